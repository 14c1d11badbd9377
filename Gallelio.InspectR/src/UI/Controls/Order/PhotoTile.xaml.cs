/*
 * A reusable Xamarin.Forms tile view with compiled XAML that exposes a tap command, a long-press
 * command and a label-visibility flag as two-way bindable properties; its long-press handler gives
 * haptic feedback through an injected service.
 */
using Gallelio.InspectR.Behaviors;
using Gallelio.InspectR.IoC;
using Gallelio.InspectR.Models.Helper;
using Gallelio.InspectR.Services;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallelio.InspectR.UI.Controls.Order
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PhotoTile : ContentView
	{
		/// <summary>
		/// The default of null means no tap command exists until one is bound or set.
		/// </summary>
		public static readonly BindableProperty TappedCommandProperty = BindableProperty.Create(
			nameof(TappedCommand),
			typeof(ICommand),
			typeof(PhotoTile),
			null,
			BindingMode.TwoWay);

		public ICommand TappedCommand
		{
			get => (ICommand)GetValue(TappedCommandProperty);
			set => SetValue(TappedCommandProperty, value);
		}

		public static readonly BindableProperty LongPressedCommandProperty = BindableProperty.Create(
			nameof(LongPressedCommand),
			typeof(ICommand),
			typeof(PhotoTile),
			null,
			BindingMode.TwoWay);

		public ICommand LongPressedCommand
		{
			get => (ICommand)GetValue(LongPressedCommandProperty);
			set => SetValue(LongPressedCommandProperty, value);
		}


		/// <summary>
		/// Defaults to true, so names are shown unless a binding or setter turns them off.
		/// </summary>
		public static readonly BindableProperty ShowPhotoLabelNamesProperty = BindableProperty.Create(
			nameof(ShowPhotoLabelNames),
			typeof(bool),
			typeof(PhotoTile), 
			true,
			BindingMode.TwoWay);

		public bool ShowPhotoLabelNames
		{
			get => (bool)GetValue(ShowPhotoLabelNamesProperty);
			set => SetValue(ShowPhotoLabelNamesProperty, value);
		}

		public PhotoTile()
		{
			// Builds the XAML-defined visual tree, which must exist before named elements or
			// handlers are used.
			InitializeComponent();
		}

		/// <summary>
		/// Resolved through Dependency.For on every access rather than stored in a field.
		/// </summary>
		protected HapticsService Haptics => Dependency.For<HapticsService>();

		void OnLongPressed(object sender, EventArgs e)
		{
			// Only plays haptic feedback; LongPressedCommand is not executed here.
			Haptics.PerformLongPress();
		}
	}
}
