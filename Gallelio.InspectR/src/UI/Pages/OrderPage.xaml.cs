/*
 * Shows one order, found by its confirmation code, and lets the user call its phone numbers, open
 * its address in a map, take, import and upload photos, and log attempts. LoadOrderAsync reads the
 * order from the local repository, asks the server when it is missing, a stub or out of date, and
 * then subscribes to Realm notifications on the order's photo labels and photos. Those
 * notifications rebuild a two-column grid of photo buttons and re-wire the handlers behind
 * PhotosToUpload. While the page is hidden, hasAppeared and needsRefresh hold rebuilds back until
 * OnAppearing runs them. After a pop, the order is unloaded only after a short delay, and
 * appearing again cancels that delay.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Humanizer;
using Humanizer.Localisation;
using Gallelio.InspectR.Exceptions;
using Gallelio.InspectR.Extensions;
using Gallelio.InspectR.IoC;
using Gallelio.InspectR.Models.Realm;
using Gallelio.InspectR.Services;
using Gallelio.InspectR.Services.Abstract;
using Gallelio.InspectR.Services.Data;
using Gallelio.InspectR.UI.Controls.Order;
using Gallelio.InspectR.Utility;
using Gallelio.InspectR.Utility.UI;
using Gallelio.InspectR.ViewModels;
using Realms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Gallelio.InspectR.Extensions.FormsExtensions;
using static Gallelio.InspectR.Utility.AsyncHelper;
using static Gallelio.InspectR.Utility.ErrorUtility;
using Expander = Gallelio.InspectR.UI.Controls.Expander;
using Location = Xamarin.Essentials.Location;
using PermissionStatus = Xamarin.Essentials.PermissionStatus;

namespace Gallelio.InspectR.UI.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OrderPage : ContentPage, IDisposable, IPushedPopped
	{
		/// <summary>
		/// Used as the grid's row and column spacing, and counted three times in the button width:
		/// once for each outer edge and once for the gap between the columns.
		/// </summary>
		public const double PhotoButtonMargin = 8;

		/// <summary>
		/// Set only between OnAppearing and OnDisappearing. While it is false, both refresh methods
		/// set needsRefresh and return without rebuilding.
		/// </summary>
		private bool hasAppeared = false;
		private bool needsRefresh = false;
		/// <summary>
		/// A snapshot of the photos that OnOrderPhotoPropertyChanged is attached to, so the
		/// handlers can be detached even after the Realm collection has changed.
		/// </summary>
		private IList<OrderPhoto> previousOrderPhotos;

		/// <summary>
		/// Each service is resolved through Dependency.For at every access instead of being kept in
		/// a field.
		/// </summary>
		private HapticsService Haptics => Dependency.For<HapticsService>();
		private OrdersRepository OrdersRepo => Dependency.For<OrdersRepository>();
		private PermissionsService Permissions => Dependency.For<PermissionsService>();
		private IPhoneService PhoneService => Dependency.For<IPhoneService>();
		private PhotoService PhotoService => Dependency.For<PhotoService>();
		private PhotosRepository PhotosRepo => Dependency.For<PhotosRepository>();
		private IToastService Toasts => Dependency.For<IToastService>();

		/// <summary>
		/// Tokens from SubscribeForNotifications. Disposing them in UnloadOrder stops the callbacks
		/// for the old order.
		/// </summary>
		private IDisposable photoLabelsSubscription;
		private IDisposable photosSubscription;
		/// <summary>
		/// Non-null while a delayed unload is pending. OnAppearing cancels it, so a page that comes
		/// back within the delay keeps its loaded order.
		/// </summary>
		private CancellationTokenSource cancelUnloadOrderSource;

		/// <summary>
		/// The view model is created and bound before InitializeComponent, and the model's command
		/// Invoked events are routed to handlers on this page.
		/// </summary>
		public OrderPage()
		{
			Model = new OrderPageViewModel();
			BindingContext = Model;

			InitializeComponent();

			Model.RefreshCommand.Invoked += OnRefresh;
			Model.PhoneNumberCommand.Invoked += OnCallPhoneNumber;
		}

		public OrderPageViewModel Model { get; }

		/// <summary>
		/// The confirmation code used for every lookup. If it is null or empty when the page
		/// appears, no load is attempted.
		/// </summary>
		public string OrderCode { get; set; }

		/// <summary>
		/// Counts photos not yet uploaded, or 0 when there is no model or order; for example 5
		/// photos with 2 uploaded gives 3. It is re-raised by RefreshOrderPhotos and whenever a
		/// photo's HasBeenUploaded changes.
		/// </summary>
		public int PhotosToUpload => Model?.Order?.Photos.Count(p => !p.HasBeenUploaded) ?? 0;

		#region Lifecycle methods

		public void Dispose()
		{
			UnloadOrder();
		}

		protected override void OnAppearing()
		{
			SafeAsyncVoid(async () =>
			{
				// A pending unload from an earlier pop is cancelled first, so that it cannot clear
				// the order this appearance is about to use.
				cancelUnloadOrderSource?.Cancel();
				cancelUnloadOrderSource = null;

				base.OnAppearing();
				AgentExpander.PropertyChanged += AgentExpanderOnPropertyChanged;

				// Set before the load, so the rebuilds that LoadOrderAsync triggers run at once
				// instead of being deferred.
				hasAppeared = true;

				// Loads only when no order is held. A page returning before its delayed unload has
				// run skips the reload.
				if (!OrderCode.IsNullOrEmpty() && Model.Order == null)
				{
					Model.IsLoading = true;

					await Task.Delay(100);
					await LoadOrderAsync();

					Model.IsLoading = false;
				}

				// needsRefresh records that one or more rebuilds were requested while the page was
				// hidden, and both are replayed once here.
				if (needsRefresh)
				{
					needsRefresh = false;

					RefreshPhotoButtonList();
					RefreshOrderPhotos();
				}
			});
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// The handler is attached again in OnAppearing, so detaching it here keeps it from
			// being added twice. The order itself stays loaded until the page is popped.
			AgentExpander.PropertyChanged -= AgentExpanderOnPropertyChanged;
			hasAppeared = false;
		}

		void IPushedPopped.OnPopped(object sender, NavigationEventArgs e)
		{
			// Schedules a delayed unload instead of unloading at once.
			SafeAsyncVoid(QueueOrderUnload);
		}

		private async Task LoadOrderAsync(bool forceRefresh = false)
		{
			// Only ApiCallException is handled here; any other exception propagates to the caller.
			try
			{
				// If we should refresh from the server first (i.e. we've "pulled to refresh")
				if (forceRefresh)
				{
					// The pull-to-refresh update goes through the repository's Realm.RunTask,
					// unlike the fallback update below, which is awaited directly.
					await OrdersRepo.Realm.RunTask(_ => OrdersRepo.UpdateSingleItemAsync(OrderCode, false));
				}

				// Try to find our order
				var order = await OrdersRepo.ByConfirmationCode(OrderCode);

				// If we can't find the order locally (or what we're found is incomplete), try updating from the server
				if (order == null || order.IsStub || OrdersRepo.NeedsUpdate)
				{
					await OrdersRepo.UpdateSingleItemAsync(OrderCode, false);
					// After a server update the lookup is repeated, this time with the second
					// argument set to true.
					order = await OrdersRepo.ByConfirmationCode(OrderCode, true);
				}

				// Runs before the null check, so a failed lookup also drops whatever order was
				// shown before, and a refresh detaches the old handlers before new ones are
				// attached.
				UnloadOrder();

				// If the order doesn't exist, send them back to the orders list
				if (order == null)
				{
					await Navigation.PopAsync();
					// The error is shown after the pop has finished and is not awaited.
					SafeAsyncVoid(() => ShowErrorMessageAsync("The requested order was not found in the system."));

					return;
				}

				Model.Order = order;

				Model.Order.Deleting += OrderWillDelete;
				Model.Order.PropertyChanged += OnOrderPropertyChanged;

				// These subscriptions drive RefreshPhotoButtonList and RefreshOrderPhotos whenever
				// the labels or photos collections change.
				photoLabelsSubscription = order.PhotoLabels.SubscribeForNotifications(OrderPhotoLabelsChanged);
				photosSubscription = order.Photos.SubscribeForNotifications(OrderPhotosCollectionChanged);

				RefreshOrderPhotos();
				RefreshPhotoButtonList();
			}
			catch (ApiCallException e)
			{
				await Navigation.PopAsync();
				UnloadOrder();

				SafeAsyncVoid(async () =>
				{
					// A 404 from the API gets the same message as an order that cannot be found
					// locally. Any other API failure is shown from the exception.
					if (e.Response?.StatusCode == HttpStatusCode.NotFound)
					{
						await ShowErrorMessageAsync("The requested order was not found in the system.");
					}
					else
					{
						await ShowErrorMessageAsync(e);
					}
				});
			}
		}

		private async Task QueueOrderUnload()
		{
			try
			{
				cancelUnloadOrderSource?.Cancel();
				// A newer pop replaces any earlier pending unload, so only the last one can run.
				cancelUnloadOrderSource = new CancellationTokenSource();

				// Wait half a second before unloading the order
				// (we never plan to return to this page, but if we _do_, we want to not have to reload)
				await Task.Delay(500, cancelUnloadOrderSource.Token);

				// UnloadOrder cancels and clears the source itself. The delay has already finished
				// by then, so that cancel has no effect here.
				UnloadOrder();

				GC.Collect();
			}
			catch (TaskCanceledException)
			{
			}
			finally
			{
				cancelUnloadOrderSource = null;
			}
		}

		/// <summary>
		/// Every step checks for null first, so repeated calls are harmless. The order is cleared
		/// only after its photo and order handlers and both Realm subscriptions are released, and
		/// the image memory cache is then cleared and a full collection forced.
		/// </summary>
		private void UnloadOrder()
		{
			if (cancelUnloadOrderSource != null)
			{
				cancelUnloadOrderSource.Cancel();
				cancelUnloadOrderSource = null;
			}

			UnloadOrderPhotos();

			if (Model.Order != null)
			{
				Model.Order.PropertyChanged -= OnOrderPropertyChanged;
				Model.Order.Deleting -= OrderWillDelete;
			}

			photoLabelsSubscription?.Dispose();
			photoLabelsSubscription = null;

			photosSubscription?.Dispose();
			photosSubscription = null;

			Model.Order = null;

			FFImageLoading.ImageService.Instance.InvalidateMemoryCache();
			GC.Collect(GC.MaxGeneration);
		}

		/// <summary>
		/// Resizes the matching expander when one of the three text fields of the order changes, so
		/// that its height fits the new text.
		/// </summary>
		private void OnOrderPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(Order.InspectorNotes))
			{
				InspectorNotesExpander.ForceUpdateSize();
			}

			if (e.PropertyName == nameof(Order.SpecialInstructions))
			{
				SpecialInstructionsExpander.ForceUpdateSize();
			}

			if (e.PropertyName == nameof(Order.AccountInstructions))
			{
				AccountInstructionsExpander.ForceUpdateSize();
			}
		}

		private void OrderWillDelete(object sender, EventArgs e)
		{
			SafeAsyncVoid(async () =>
			{
				// Only the order currently shown counts. The loop pops until this page is gone
				// from the stack, which also removes any pages pushed above it.
				if (sender is Order order && order == Model.Order)
				{
					// Pop back to the order list
					while (Navigation.NavigationStack.Contains(this))
					{
						await Navigation.PopAsync();
					}
				}
			}, true);
		}

		#endregion

		#region Layout overrides

		private void OnSizeChanged(object sender, EventArgs e)
		{
			// Width minus three margins, split over two columns, with a 3:2 aspect ratio. For
			// example, a width of 400 gives (400 - 16 - 8) / 2 = 188 wide and about 125.3 high.
			Model.PhotoButtonWidth = (Width - PhotoButtonMargin * 2 - PhotoButtonMargin) / 2;
			Model.PhotoButtonHeight = Model.PhotoButtonWidth * 2.0 / 3.0;

			RefreshPhotoButtonList();
		}

		#endregion

		#region UI methods

		private void OnRefresh(object sender, object e)
		{
			// IsRefreshing is cleared in finally, so the refresh spinner stops even when the load
			// throws.
			SafeAsyncVoid(async () =>
			{
				try
				{
					Model.IsRefreshing = true;
					await LoadOrderAsync(forceRefresh: true);
				}
				finally
				{
					Model.IsRefreshing = false;
				}
			});
		}

		private void OnCallPhoneNumber(object sender, object param)
		{
			SafeAsyncVoid(async () =>
			{
				// Only a non-blank string parameter is acted on.
				if (!(param is string phoneNumber) || phoneNumber.IsNullOrWhiteSpace())
				{
					return;
				}

				var order = Model.Order;

				Log.Activity(nameof(OrderPage), $"Calling phone number \"{phoneNumber}\" for order \"{order.ConfirmationCode}\"");

				// Limits how long the call is waited on. When it fires, the
				// OperationCanceledException below ends the flow without opening an attempt page.
				using var cancelSource = new CancellationTokenSource(Constants.Calls.MaximumCallDuration);

				try
				{
					// Request permission first
					var phonePermission = await Permissions.RequestPermissionAsync<Permissions.Phone>(
						"You must grant the app permission to make phone calls in order to use this feature.");

					if (!phonePermission)
					{
						return;
					}

					// Note this as the phone call time
					var callDateTime = DateTime.Now;

					var duration = await PhoneService.CallPhoneNumberAsync(phoneNumber, cancelSource.Token);

					var attemptPage = new AddAttemptPage
					{
						Order = order,
						Model =
						{
							AttemptDate = callDateTime.Date,
							AttemptTime = callDateTime.TimeOfDay,
							AttemptDateTimeDisabled = true,
							AttemptType = order.Metadata.AvailableAttemptTypes.SingleOrDefault(at => at.Id == 1),
							PhoneCallDuration = duration,
							NumberCalled = order.GetPhoneNumberType(phoneNumber),
						},
					};

					Log.Activity(nameof(OrderPage), $"Moving to \"Add Attempt\" page for order \"{order.ConfirmationCode}\" due to a phone call that lasted {duration.Humanize(precision: 1, minUnit: TimeUnit.Second, maxUnit: TimeUnit.Week)}");

					await Navigation.PushModalAsync(attemptPage.AsNavigationPage());
				}
				catch (InvalidOperationException e)
				{
					// This should practically never happen, because the underlying framework call to get the permissions
					// for the app is synchronous and will always happen before we create the cancellation source :P
					await ShowErrorMessageAsync(e.Message);
				}
				catch (NotSupportedException)
				{
					// Rare, but can happen (maybe someone installs this app on an iPod Touch? :P)
					await ShowErrorMessageAsync("Your device does not support making phone calls.");
				}
				catch (OperationCanceledException)
				{
					// Do nothing
				}
			});
		}

		private void OrderPhotoLabelsChanged(IRealmCollection<PhotoLabel> realmCollection, ChangeSet changes, Exception error)
		{
			// Rebuilds only when CollectionItselfDidChange reports true for the change set; the
			// error argument is not inspected.
			if (changes.CollectionItselfDidChange())
			{
				RefreshPhotoButtonList();
			}
		}

		private void OrderPhotosCollectionChanged(IRealmCollection<OrderPhoto> realmCollection, ChangeSet changes, Exception error)
		{
			if (changes.CollectionItselfDidChange())
			{
				RefreshOrderPhotos();
			}
		}

		private void UnloadOrderPhotos()
		{
			// Detaches from the snapshot rather than from the live collection, so photos removed
			// since the last refresh also lose their handler.
			if (previousOrderPhotos != null)
			{
				foreach (var orderPhoto in previousOrderPhotos)
				{
					orderPhoto.PropertyChanged -= OnOrderPhotoPropertyChanged;
				}

				previousOrderPhotos.Clear();
				previousOrderPhotos = null;
			}
		}

		private void RefreshOrderPhotos()
		{
			// Deferred while the page is hidden and replayed by OnAppearing.
			if (!hasAppeared)
			{
				needsRefresh = true;
				return;
			}

			UnloadOrderPhotos();

			if (Model?.Order?.Photos != null)
			{
				// A fresh snapshot ensures that newly added photos get the handler too.
				previousOrderPhotos = Model.Order.Photos.ToList();

				foreach (var orderPhoto in previousOrderPhotos)
				{
					orderPhoto.PropertyChanged += OnOrderPhotoPropertyChanged;
				}
			}

			// Raised even when there is no order, so bindings fall back to 0.
			OnPropertyChanged(nameof(PhotosToUpload));
		}

		private void OnOrderPhotoPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(OrderPhoto.HasBeenUploaded))
			{
				OnPropertyChanged(nameof(PhotosToUpload));
			}
		}

		private void ClearPhotoButtonsList()
		{
			// Each PhotoButton is told it is disappearing before every child, including the
			// add-new button, is removed from the grid.
			PhotoButtonsGrid.Children.OfType<PhotoButton>()
				.ForEach(photoButton =>
				{
					photoButton.OnDisappearing();
				});

			PhotoButtonsGrid.Children.Clear();
		}

		private void RefreshPhotoButtonList()
		{
			if (!hasAppeared)
			{
				needsRefresh = true;
				return;
			}

			var orderPhotoLabels = new List<PhotoLabel>();

			// Get our .NET list from the realm results
			if (Model.Order is { IsValid: true, PhotoLabels: not null })
			{
				// Only labels that are required or always shown get a button, ordered by Sequence,
				// then GroupId, then Id.
				orderPhotoLabels.AddRange(
					Model.Order.PhotoLabels.Where(i => i.Required || i.AlwaysShow).OrderBy(i => i.Sequence).ThenBy(i => i.GroupId).ThenBy(i => i.Id));
			}

			// The grid's first child is kept as the add-new button and put back at row 0, column 0
			// of the new grid.
			var addNewPhotoButton = PhotoButtonsGrid.Children.First();

			ClearPhotoButtonsList();
			MainStack.Children.Remove(PhotoButtonsGrid);

			var padding = PhotoButtonsGrid.Padding;

			// The grid is rebuilt from scratch with the old padding and is added back to the end
			// of MainStack.
			PhotoButtonsGrid = new Grid
			{
				Padding = padding,
				RowSpacing = PhotoButtonMargin,
				ColumnSpacing = PhotoButtonMargin,
			};

			// One extra slot is counted for the add-new button; for example 4 labels gives ceil(5
			// / 2.0) = 3 rows.
			var rows = Math.Ceiling((orderPhotoLabels.Count + 1) / 2.0);

			for (var i = 0; i < 2; i++)
			{
				PhotoButtonsGrid.ColumnDefinitions.Add(new ColumnDefinition
				{
					Width = new GridLength(Model.PhotoButtonWidth),
				});
			}

			for (var i = 0; i < rows; i++)
			{
				PhotoButtonsGrid.RowDefinitions.Add(new RowDefinition
				{
					Height = new GridLength(Model.PhotoButtonHeight),
				});
			}

			PhotoButtonsGrid.Children.Add(addNewPhotoButton, 0, 0);

			if (orderPhotoLabels.IsNullOrEmpty())
			{
				MainStack.Children.Add(PhotoButtonsGrid);
				return;
			}

			foreach (var (i, label) in orderPhotoLabels.Pairs())
			{
				// Label i takes slot i + 1. So label 0 goes to row 0, column 1; label 1 to row 1,
				// column 0; and label 2 to row 1, column 1.
				var row = (i + 1) / 2;
				var column = (i + 1) % 2;

				var photoButton = new PhotoButton
				{
					Label = label,
				};

				photoButton.Clicked += OnPhotoButtonClicked;
				photoButton.AddAdditionalPhotoClicked += OnPhotoButtonAddAdditionalPhotoClicked;
				photoButton.AddUnavailablePhotoClicked += OnPhotoButtonAddUnavailablePhotoClicked;

				PhotoButtonsGrid.Children.Add(photoButton, column, row);
				
				photoButton.OnAppearing();
			}
			
			MainStack.Children.Add(PhotoButtonsGrid);

			GC.Collect();
		}

		private void OnAddressButtonClicked(object sender, EventArgs e)
		{
			SafeAsyncVoid(async () =>
			{
				var address = Model.Order?.Address;

				// With no order or no address, the tap does nothing.
				if (address == null)
				{
					return;
				}

				Log.Activity(nameof(OrderPage), $"Requesting navigation for order \"{Model.Order.ConfirmationCode}\"");

				var location = new Location(address.Latitude, address.Longitude);

				try
				{
					await Map.OpenAsync(location);
				}
				catch (Exception ex)
				{
					Toasts.ShowToast("Could not open map application", ToastLength.Short);

					Log.Error(nameof(OrderPage), $"Error opening map application for order \"{Model.Order.ConfirmationCode}\"");
					Log.Error(nameof(OrderPage), ex.ToString());
				}
			});
		}

		private void AgentExpanderOnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			SafeAsyncVoid(async () =>
			{
				if (e.PropertyName == nameof(Expander.IsExpanded))
				{
					// The collapsed-state label fades out when the expander opens and back in when
					// it closes, over 250 ms each way.
					if (AgentExpander.IsExpanded)
					{
						await AgentExpanderLabelClosed.FadeTo(0.0, 250, Easing.CubicOut);
					}
					else
					{
						await AgentExpanderLabelClosed.FadeTo(1.0, 250, Easing.CubicOut);
					}
				}
			});
		}

		private void OnAllPhotosButtonClicked(object sender, EventArgs e)
		{
			SafeAsyncVoid(() =>
			{
				return this.DisableWhile(async () =>
				{
					// The order is captured once, so the photos page and any details page it opens
					// share the same instance.
					var order = Model.Order;

					var photosPage = new PhotosPage
					{
						Order = order,
						Photos = order.Photos,
						Title = "All Photos for Order",
					};

					photosPage.PhotoTapped += (_, ev) =>
					{
						SafeAsyncVoid(async () =>
						{
							var onePhotoPage = new PhotoDetailsPage
							{
								Order = order,
								SelectedPhoto = ev.OrderPhoto,
							};

							await Navigation.PushAsync(onePhotoPage);
						});
					};

					await Navigation.PushAsync(photosPage);
				});
			});
		}

		private void OnPhotoButtonClicked(object sender, EventArgs e)
		{
			SafeAsyncVoid(async () =>
			{
				if (!(sender is PhotoButton photoButton))
				{
					return;
				}

				var order = Model.Order;
				var label = photoButton.Label;
				// The menu is built around the label's MainPhoto.
				var orderPhoto = label.MainPhoto;

				await PhotoService.ShowPhotoMenuAsync(this, order, label, orderPhoto);
			});
		}

		private void OnPhotoButtonAddAdditionalPhotoClicked(object sender, EventArgs e)
		{
			SafeAsyncVoid(async () =>
			{
				if (!(sender is PhotoButton photoButton))
				{
					return;
				}

				var order = Model.Order;
				var label = photoButton.Label;

				// Take another picture
				Log.Activity(nameof(OrderPage), $"About to take additional photo for \"{label.Name}\"");

				await PhotoService.TakePhotoAsync(order, label, this);
			});
		}

		private void OnPhotoButtonAddUnavailablePhotoClicked(object sender, EventArgs e)
		{
			SafeAsyncVoid(async () =>
			{
				if (!(sender is PhotoButton photoButton))
				{
					return;
				}

				var order = Model.Order;
				var label = photoButton.Label;

				// Add an "Unavailable" photo
				Log.Activity(nameof(OrderPage), $"About to add \"Unavailable\" photo for \"{label.Name}\"");

				await PhotoService.AddUnavailablePhotoAsync(order, label, this);
			});
		}

		#endregion UI methods

		#region Action methods

		private void OnTakePhotoAction(object sender, EventArgs e)
		{
			SafeAsyncVoid(async () =>
			{
				// Take another picture
				Log.Activity(nameof(OrderPage), $"About to take a miscellaneous (unlabeled) photo");

				// A null label makes this the unlabeled, miscellaneous photo that the log entry
				// names.
				await PhotoService.TakePhotoAsync(Model.Order, null, this);
			});
		}

		private void OnAddPhotosFromGalleryAction(object sender, EventArgs e)
		{
			SafeAsyncVoid(async () =>
			{
				try
				{
					// The page is disabled during the gallery import and is re-enabled in finally,
					// even if the import throws.
					IsEnabled = false;
					await PhotoService.AddPhotosFromGalleryAsync(Model.Order, this);
				}
				finally
				{
					IsEnabled = true;
				}
			});
		}

		private void OnAddAttemptAction(object sender, EventArgs e)
		{
			SafeAsyncVoid(async () =>
			{
				// Unlike the attempt opened after a phone call, no date, type or call details are
				// pre-filled here.
				var addAttemptPage = new AddAttemptPage { Order = Model.Order };
				
				Log.Activity(nameof(OrderPage), $"Moving to \"Add Attempt\" page for order \"{Model.Order.ConfirmationCode}\"");
				
				await Navigation.PushModalAsync(addAttemptPage.AsNavigationPage());
			});
		}

		#endregion Action methods

		#region Inspector Notes

		private void OnInspectorNotesAction(object sender, EventArgs e)
		{
			AsyncHelper.SafeAsyncVoid(async () =>
			{
				await Navigation.PushModalAsync(new InspectorNotesPage(Model.Order).AsNavigationPage());
			});
		}

		private void OnInspectorNotesLongPress(object sender, EventArgs e)
		{
			AsyncHelper.SafeAsyncVoid(async () =>
			{
				// Blank or missing notes are not copied, and then no haptic or toast is given
				// either.
				if (string.IsNullOrWhiteSpace(Model.Order?.InspectorNotes))
					return;

				await Clipboard.SetTextAsync(Model.Order.InspectorNotes);

				Haptics.PerformLongPress();

				Toasts.ShowToast("Inspector notes copied to clipboard", ToastLength.Short);
			}, true);
		}

		#endregion

		#region Photo Uploading

		private void OnUploadButtonClicked(object sender, EventArgs e)
		{
			AsyncHelper.SafeAsyncVoid(async () =>
			{
				// Uploads are refused unless the platform reports full internet access.
				if (Connectivity.NetworkAccess != NetworkAccess.Internet)
				{
					await DisplayAlert("Internet Connection Required", "It appears your device is not connected to the internet, or your connection is unreliable. Photos cannot be uploaded without a working internet connection.", "OK");
					return;
				}

				var photoCount = Model.Order.Photos.Count(p => !p.HasBeenUploaded);
				
				var msg = $"Are you sure you want to upload {photoCount} photos for this order?";

				// Sums the shortfall over the required labels only, never going below zero for a
				// label. For example, a label that needs 2 and has 1, plus one that needs 1 and
				// has 3, gives 1 + 0 = 1, which uses the singular note.
				var missingRequiredPhotoCount = Model.Order.PhotoLabels
														   .Where(i => i.Required)
														   .Sum(i => Math.Max(0, i.RequiredCount - i.Photos.Count()));

				if (missingRequiredPhotoCount == 1)
				{
					msg += $"\n\nNote: there is still 1 required photo that has not been taken";
				}
				else if (missingRequiredPhotoCount > 1)
				{
					msg += $"\n\nNote: there are still {missingRequiredPhotoCount} required photos that have not been taken";
				}

				var doUpload = await DisplayAlert("Upload Photos", msg, "Upload", "Cancel");

				if (!doUpload)
					return;

				// A second confirmation from PhotoService can also stop the upload.
				if (!await PhotoService.ConfirmUploadIfNeededAsync(this))
					return;

				var result = await PhotoService.UploadOrderPhotosAsync(Model.Order, this);

				// An upload that did not complete returns without a summary dialog and without
				// refreshing the count.
				if (!result.Completed)
					return;

				if (result.Exceptions.Any())
				{
					Log.Activity(nameof(OrderPage), $"{result.TotalPhotos - result.Exceptions.Count} of {result.TotalPhotos} photos were uploaded for order \"{Model.Order.ConfirmationCode}\"");

					await DisplayAlert("Error", $"{result.Exceptions.Count} out of {result.TotalPhotos} photos failed to upload", "OK");
				}
				else
				{
					Log.Activity(nameof(OrderPage), $"{result.TotalPhotos} photos were uploaded for order \"{Model.Order.ConfirmationCode}\"");
					
					await DisplayAlert("Success", $"{result.TotalPhotos} photos were successfully uploaded", "OK");
				}

				// Re-snapshots the photos and re-raises PhotosToUpload, so the shown count
				// reflects this upload.
				RefreshOrderPhotos();
			});

		}

		#endregion
	}
}
