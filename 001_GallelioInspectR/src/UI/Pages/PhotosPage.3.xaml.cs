using System;
using System.Collections.Generic;
using Gallelio.InspectR.Utility;
using Gallelio.InspectR.Utility.UI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Helpers;
using Gallelio.InspectR.Utility.UI.Animations;
using Gallelio.InspectR.Models.Realm;
using Gallelio.InspectR.UI.Views;

namespace Gallelio.InspectR.UI.Pages
{
	public partial class PhotosPage : ContentPage, IPushedPopped
	{
		/// <summary>
		/// Order the page shows photos for; defaults to null until bound. TwoWay lets a change made
		/// through the page flow back to the binding source.
		/// </summary>
		public static readonly BindableProperty OrderProperty =
			BindableProperty.Create(
				"Order",
				typeof(Order), // Type of the property
				typeof(PhotosPage), // Type of the page
				null, // This is the default value
				BindingMode.TwoWay
			);

		/// <summary>
		/// Photo list shown on the page. Each assignment, including null, runs
		/// PhotosPropertyChanged, so the displayed list follows this property.
		/// </summary>
		public static readonly BindableProperty PhotosProperty =
			BindableProperty.Create(
				"Photos",
				typeof(IEnumerable<OrderPhoto>), // Type of the property
				typeof(PhotosPage), // Type of the page
				null, // This is the default value
				BindingMode.TwoWay,
				propertyChanged: PhotosPropertyChanged
			);

		public static readonly BindableProperty ShowPhotoLabelNamesProperty =
			BindableProperty.Create(
				"ShowPhotoLabelNames",
				typeof(bool), // Type of the property
				typeof(PhotosPage), // Type of the page
				true, // This is the default value
				BindingMode.TwoWay
			);

		/// <summary>
		/// Optional label limit; null, the default, applies no label restriction.
		/// </summary>
		public static readonly BindableProperty ForLabelProperty =
			BindableProperty.Create(
				"ForLabel",
				typeof(PhotoLabel), // Type of the property
				typeof(PhotosPage), // Type of the page
				null, // This is the default value
				BindingMode.TwoWay
			);
	}
}
