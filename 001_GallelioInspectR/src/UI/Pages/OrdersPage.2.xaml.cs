using Gallelio.InspectR.Exceptions;
using Gallelio.InspectR.Models.Realm;
using Gallelio.InspectR.Services.Abstract;
using Gallelio.InspectR.UI.Controls;
using Gallelio.InspectR.Utility;
using Gallelio.InspectR.ViewModels;
using Realms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System;
using Gallelio.InspectR.Utility.UI.Pages;
using Gallelio.InspectR.Utility.UI.Controls;

namespace Gallelio.InspectR.UI.Pages
{
	public partial class OrdersPage : DrawerPage, IDisposable
	{
		/// <summary>
		/// FilterMode starts as OrderFilterMode.None. Like every property declared here, it binds
		/// two-way by default, so markup bindings without an explicit mode also push values set on
		/// the page back to the source.
		/// </summary>
		public static readonly BindableProperty FilterModeProperty = BindableProperty.Create(
			propertyName: nameof(FilterMode),
			returnType: typeof(OrderFilterMode),
			declaringType: typeof(OrdersPage),
			defaultValue: OrderFilterMode.None,
			defaultBindingMode: BindingMode.TwoWay
			);

		/// <summary>
		/// FilterParameter is a nullable int with no default, so it starts as null.
		/// </summary>
		public static readonly BindableProperty FilterParameterProperty = BindableProperty.Create(
			propertyName: nameof(FilterParameter),
			returnType: typeof(int?),
			declaringType: typeof(OrdersPage),
			defaultBindingMode: BindingMode.TwoWay
			);

		public static readonly BindableProperty NoOrdersTextProperty = BindableProperty.Create(
			propertyName: nameof(NoOrdersText),
			returnType: typeof(string),
			declaringType: typeof(OrdersPage),
			defaultBindingMode: BindingMode.TwoWay
			);

		/// <summary>
		/// TotalOrderCount and VisibleOrderCount have no explicit default, so both start at 0 until
		/// a value is assigned or bound.
		/// </summary>
		public static readonly BindableProperty TotalOrderCountProperty = BindableProperty.Create(
			propertyName: nameof(TotalOrderCount),
			returnType: typeof(int),
			declaringType: typeof(OrdersPage),
			defaultBindingMode: BindingMode.TwoWay
			);

		public static readonly BindableProperty VisibleOrderCountProperty = BindableProperty.Create(
			propertyName: nameof(VisibleOrderCount),
			returnType: typeof(int),
			declaringType: typeof(OrdersPage),
			defaultBindingMode: BindingMode.TwoWay
			);
	}
}
