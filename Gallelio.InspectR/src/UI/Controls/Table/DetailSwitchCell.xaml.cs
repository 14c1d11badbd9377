/*
 * Table cell with text and detail strings plus a boolean On state, all exposed as bindable
 * properties for XAML binding. The change callback of On turns each new bool value into a
 * ToggledEventArgs raised through OnChanged.
 */
using System;
using Gallelio.InspectR.Extensions.Xaml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallelio.InspectR.UI.Controls.Table
{
	[XamlCompilation( XamlCompilationOptions.Compile )]
	public partial class DetailSwitchCell : ViewCell
	{
		/// <summary>
		/// Bound one-way by default, so the source sets the text and changes on the cell are not
		/// written back.
		/// </summary>
		public static readonly BindableProperty TextProperty =
			BindableProperty.Create( "Text", typeof ( string ), typeof ( DetailSwitchCell ), default( string ),
									 BindingMode.OneWay );

		public string Text
		{
			get => ( string ) GetValue( TextProperty );
			set => SetValue( TextProperty, value );
		}

		public DetailSwitchCell()
		{
			InitializeComponent();
		}

		public static readonly BindableProperty DetailProperty =
			BindableProperty.Create( "Detail", typeof ( string ), typeof ( DetailSwitchCell ), default( string ),
									 BindingMode.OneWay );

		public string Detail
		{
			get => ( string ) GetValue( DetailProperty );
			set => SetValue( DetailProperty, value );
		}

		/// <summary>
		/// Two-way by default, so a value set on the cell is written back to its bound source.
		/// </summary>
		public static readonly BindableProperty OnProperty =
			BindableProperty.Create( "On", typeof ( bool ), typeof ( DetailSwitchCell ), null, BindingMode.TwoWay,
									 propertyChanged: OnPropertyChanged );

		private static void OnPropertyChanged( BindableObject bindable, object oldValue, object newValue )
		{
			// These guards skip the event for any other bindable or non-bool value instead of
			// throwing on a cast.
			if ( !( bindable is DetailSwitchCell cell ) ) return;
			if ( !( newValue is bool on ) ) return;

			cell.OnChanged?.Invoke( cell, new ToggledEventArgs( on ) );
		}

		public bool On
		{
			get => ( bool ) GetValue( OnProperty );
			set => SetValue( OnProperty, value );
		}

		/// <summary>
		/// Raised from the On change callback, with the cell as sender.
		/// </summary>
		public event EventHandler< ToggledEventArgs > OnChanged;
	}
}
