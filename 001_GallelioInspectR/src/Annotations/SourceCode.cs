namespace Gallelio.InspectR.Annotations
{
	public enum AssertionConditionType
	{
		IS_TRUE,
		IS_FALSE,
		IS_NULL,
		IS_NOT_NULL
	}
	[global::System.Flags]
	public enum CollectionAccessType
	{
		None = 0,
		Read = 1,
		ModifyExistingContent = 2,
		/// <summary>
		/// UpdatedContent is 6, so it includes the ModifyExistingContent bit (2) plus 4; a check
		/// for ModifyExistingContent also matches UpdatedContent.
		/// </summary>
		UpdatedContent = 6
	}
	[global::System.Flags]
	public enum ImplicitUseKindFlags
	{
		/// <summary>
		/// Default is 7, the union of Access, Assign and InstantiatedWithFixedConstructorSignature
		/// (1|2|4); it excludes InstantiatedNoFixedConstructorSignature.
		/// </summary>
		Default = 7,
		Access = 1,
		Assign = 2,
		InstantiatedWithFixedConstructorSignature = 4,
		InstantiatedNoFixedConstructorSignature = 8
	}
	[global::System.Flags]
	public enum ImplicitUseTargetFlags
	{
		/// <summary>
		/// Default and Itself share the value 1, so they cannot be told apart at runtime.
		/// </summary>
		Default = 1,
		Itself = 1,
		Members = 2,
		WithMembers = 3
	}
}
namespace Gallelio.InspectR.Converters
{
	public enum ArithmeticOperation
	{
		Add,
		Subtract,
		Multiply,
		Divide,
		Modulo
	}
	public enum CollectionConverterMode
	{
		Empty,
		NotEmpty
	}
	public enum ComparisonMode
	{
		EqualTo,
		GreaterThan,
		GreaterThanOrEqualTo,
		LessThan,
		LessThanOrEqualTo,
		OneOf,
		NotOneOf,
		IsNull,
		IsNotNull
	}
}
namespace Gallelio.InspectR.Converters.Case
{
	public interface IChooseElement
	{
		object Then { get; }
	}
}
namespace Gallelio.InspectR.Converters.Multi
{
	public enum BooleanOperation
	{
		And,
		Or
	}
}
namespace Gallelio.InspectR.Effects
{
	public enum AutofillContentType
	{
		None,
		Username,
		Password
	}
}
namespace Gallelio.InspectR.Models.Api
{
	/// <summary>
	/// Serialized by name, not number, so renaming a member changes the JSON it reads and writes.
	/// </summary>
	[global::Newtonsoft.Json.JsonConverterAttribute(typeof(global::Newtonsoft.Json.Converters.StringEnumConverter))]
	public enum ApiMessageSeverity
	{
		/// <summary>
		/// Debug is -1, so Information starts at 0 and the later members follow from there.
		/// </summary>
		Debug = -1,
		Information,
		Warning,
		Error,
		Critical
	}
}
namespace Gallelio.InspectR.Realms
{
	public interface IRealmMigration
	{
		void Migrate(global::Realms.Realm oldRealm, global::Realms.Realm newRealm);
	}
}
namespace Gallelio.InspectR.Services
{
	public delegate void AppErrorEventHandler(string source, AppErrorEventArgs args);
	public enum PermissionResult
	{
		Granted,
		Denied,
		Unknown,
		Disabled
	}
}
namespace Gallelio.InspectR.Services.Abstract
{
	public interface IDeviceMediaService
	{
		global::System.Threading.Tasks.Task SavePhotoToGalleryAsync(global::System.IO.Stream photoStream, string photoFilename);

		global::System.Threading.Tasks.Task<bool> VerifyPhotoPermissionsAsync(bool reverifyLimited = true);
	}
}
