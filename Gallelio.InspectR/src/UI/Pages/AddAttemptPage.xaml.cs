/*
 * Records a contact attempt for an order on a modal page. Setting the Order bindable property
 * fills the view model's option lists from the order's metadata, and offers a phone number choice
 * only when the order has that number. Save validates the view model, fills in a location if none
 * is set, builds an API attempt and posts it under the order's confirmation code, then closes the
 * modal. Cancel closes the modal, first asking for confirmation when the view model reports any
 * data. A focused editor is scrolled into view after a short delay.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Gallelio.InspectR.Extensions;
using Gallelio.InspectR.IoC;
using Gallelio.InspectR.Services.Abstract;
using Gallelio.InspectR.Services.Api;
using Gallelio.InspectR.Utility;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallelio.InspectR.UI.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddAttemptPage : ContentPage
	{
		/// <summary>
		/// Bindable property used to update order using bindings.
		/// </summary>
		public static readonly BindableProperty OrderProperty = BindableProperty.Create("Order", typeof(Models.Realm.Order), typeof(AddAttemptPage), null, BindingMode.OneWay, null, OnOrderPropertyChanged, null, null, null);

		private static void OnOrderPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			// The callback is static and shared by every instance, so it casts the sender back to
			// the page and ignores any other bindable.
			if (!(bindable is AddAttemptPage page))
				return;

			page.OnOrderChanged();
		}

		public Models.Realm.Order Order
		{
			get => (Models.Realm.Order)GetValue(OrderProperty);
			set => SetValue(OrderProperty, value);
		}

		public AddAttemptPage()
		{
			InitializeComponent();
			
			// One view model instance serves as both binding context and Model, so the lists that
			// OnOrderChanged assigns reach the bindings.
			BindingContext = Model = new ViewModels.AddAttemptViewModel();
		}

		public ViewModels.AddAttemptViewModel Model { get; }

		/// <summary>
		/// The service is resolved from the container on each access rather than stored.
		/// </summary>
		private OrdersApi OrdersApi => Dependency.For<OrdersApi>();

		private IToastService Toasts => Dependency.For<IToastService>();
		
		private void OnOrderChanged()
		{
			// Load available options from the order
			if (Order == null)
			{
				// Clearing the order assigns empty lists rather than null.
				Model.AttemptTypes = new System.Collections.Generic.List<Models.Realm.AttemptType>();
				Model.AttemptActions = new System.Collections.Generic.List<Models.Realm.AttemptAction>();
				Model.AttemptResults = new System.Collections.Generic.List<Models.Realm.AttemptResult>();
				Model.AttemptPhoneNumbers = new System.Collections.Generic.List<Models.Realm.AttemptPhoneNumber>();

				return;
			}
			
			// ToList copies each metadata collection into a new list for the view model.
			Model.AttemptTypes = Order.Metadata.AvailableAttemptTypes.ToList();
			Model.AttemptActions = Order.Metadata.AvailableAttemptActions.ToList();
			Model.AttemptResults = Order.Metadata.AvailableAttemptResults.ToList();
			Model.AttemptPhoneNumbers = GetAvailablePhoneNumbers().ToList();
		}

		private System.Collections.Generic.IEnumerable<Models.Realm.AttemptPhoneNumber> GetAvailablePhoneNumbers()
		{
			return Order.Metadata.AvailableAttemptPhoneNumbers.Where(apn =>
			{
				// Ids 1 to 5 map to the order's phone fields, and an option is kept only when its
				// field holds non-blank text. For example, if InsuredPhoneNumber2 is blank, the
				// option with id 3 is dropped. Any other id is always kept.
				return apn.Id switch {
					1 => !string.IsNullOrWhiteSpace(Order.AgentPhoneNumber),
					2 => !string.IsNullOrWhiteSpace(Order.InsuredPhoneNumber),
					3 => !string.IsNullOrWhiteSpace(Order.InsuredPhoneNumber2),
					4 => !string.IsNullOrWhiteSpace(Order.PhoneNumberObtained1),
					5 => !string.IsNullOrWhiteSpace(Order.PhoneNumberObtained2),
					_ => true,
				};
			});
		}

		private void OnCancelClicked(object sender, EventArgs e)
		{
			AsyncHelper.SafeAsyncVoid(async () =>
			{
				// The confirmation appears only when the view model reports data; otherwise the
				// modal closes at once.
				if (Model.HasAnyData)
				{
					if (!await DisplayAlert(
						"Unsaved Changes",
						"There are unsaved changes on this attempt. If you cancel now, these changes will not be saved. Are you sure you want to cancel this attempt?",
						"Yes, Cancel",
						"Keep Editing"))
						return;
				}
				
				await Navigation.PopModalAsync();
			});
		}

		private void OnSaveClicked(object sender, EventArgs e)
		{
			AsyncHelper.SafeAsyncVoid(async () =>
			{
				Model.Validate();
				
				// Validate runs first so that IsValidOverall reflects the current input.
				if (!Model.IsValidOverall)
				{
					Toasts.ShowToast("Please correct any errors before saving the attempt", ToastLength.Short);
					
					return;
				}

				// The attempt is placed where the device is when it is saved.
				Model.Location ??= await GetLocationAsync();

				// A missing location is sent as 0,0. GetAppointmentDateTime gives the appointment,
				// and the call duration goes in seconds, so a 1:30 call is sent as 90.
				var attempt = new Models.Api.Attempt
				{
					DateTime = Model.AttemptDate.Add(Model.AttemptTime),
					Latitude = (decimal)(Model.Location?.Latitude ?? 0),
					Longitude = (decimal)(Model.Location?.Longitude ?? 0),
					
					TypeId = Model.AttemptType.Id,
					ActionId = Model.AttemptAction.Id,
					ActionOther = Model.AttemptOther,
					
					NumberCalledId = Model.NumberCalled?.Id,
					NumberCalledOther = Model.NumberCalledOther,
					
					ResultId = Model.AttemptResult.Id,
					NumberObtained = Model.PhoneNumberObtained,
					
					AppointmentDateTime = GetAppointmentDateTime(),
					
					Comments = Model.Comments,
					
					Duration = (decimal?)Model.PhoneCallDuration?.TotalSeconds,
				};
				
				// The attempt is logged as JSON before it is sent.
				Log.Activity(nameof(AddAttemptPage), "User is submitting new attempt: " + JsonConvert.SerializeObject(attempt));

				// If the API call throws, the lines below are skipped, so no success toast is
				// shown and the page stays open.
				await this.WithActivityMessageAsync("Saving attempt...", () => OrdersApi.CreateAttemptAsync(Order.ConfirmationCode, attempt));

				Log.Activity(nameof(AddAttemptPage), "Attempt submitted");
				
				Toasts.ShowToast("Attempt saved successfully", ToastLength.Short);
				
				await Navigation.PopModalAsync();
			});
		}

		/// <summary>
		/// The last known position, or a fresh fix within 10 seconds; null when location is
		/// disabled, not permitted or unavailable.
		/// </summary>
		private static async Task<Location> GetLocationAsync()
		{
			try
			{
				// The cached position is preferred. A fresh request with a 10 second timeout runs
				// only when no cached position exists.
				return await Geolocation.GetLastKnownLocationAsync()
					?? await Geolocation.GetLocationAsync(new GeolocationRequest { Timeout = TimeSpan.FromSeconds(10) });
			}
			catch (Exception ex) when (ex is FeatureNotEnabledException || ex is FeatureNotSupportedException || ex is PermissionException)
			{
				// Only these three exception types give null; any other exception propagates to
				// the caller.
				return null;
			}
		}

		/// <summary>
		/// Gets the appointment date and time when an appointment is required.
		/// </summary>
		/// <returns>The combined appointment date and time, or null when no appointment is required.</returns>
		private DateTime? GetAppointmentDateTime()
		{
			if (Model.AppointmentDateTimeRequired)
			{
				// The time of day is added to the date, so a date at midnight plus 14:30 gives
				// 14:30 on that day.
				return Model.AppointmentDate.Add(Model.AppointmentTime);
			}

			// For DateTime?, default is null.
			return default;
		}

		private void EditorFocused(object sender, FocusEventArgs e)
		{
			AsyncHelper.SafeAsyncVoid(async () =>
			{
				// Senders that are not visual elements have nothing to scroll to, so they are
				// ignored.
				if (!(sender is VisualElement element))
					return;

				// Arbitrary delay to let the keyboard pop up and the scroll view resize
				await Task.Delay(200);

				// Scroll into view
				await ScrollView.ScrollToAsync(element, ScrollToPosition.MakeVisible, false);
			}, true);
		}
	}
}
