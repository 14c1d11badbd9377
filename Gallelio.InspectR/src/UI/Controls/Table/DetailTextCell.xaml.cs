/*
 * Declares a view cell with two string bindable properties, Text and Detail, whose CLR wrappers
 * read and write the values through GetValue and SetValue; the constructor loads the compiled
 * XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallelio.InspectR.UI.Controls.Table
{
	/// <summary>
	/// Table cell with a title and a line of detail below it; taps arrive as Cell.Tapped.
	/// </summary>
	[XamlCompilation( XamlCompilationOptions.Compile )]
	public partial class DetailTextCell : ViewCell
	{
		/// <summary>
		/// OneWay means a binding carries source changes into the cell but never writes back;
		/// unset, the value is null.
		/// </summary>
		public static readonly BindableProperty TextProperty =
			BindableProperty.Create( "Text", typeof ( string ), typeof ( DetailTextCell ), default( string ),
									 BindingMode.OneWay );

		public string Text
		{
			get => ( string ) GetValue( TextProperty );
			set => SetValue( TextProperty, value );
		}

		public DetailTextCell()
		{
			InitializeComponent();
		}

		public static readonly BindableProperty DetailProperty =
			BindableProperty.Create( "Detail", typeof ( string ), typeof ( DetailTextCell ), default( string ),
									 BindingMode.OneWay );

		public string Detail
		{
			get => ( string ) GetValue( DetailProperty );
			set => SetValue( DetailProperty, value );
		}
	}
}
