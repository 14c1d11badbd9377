using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Gallelio.InspectR.ApiClient.Web.Interfaces;
using Gallelio.InspectR.ApiClient.Web.Model;
using Gallelio.InspectR.Api.V1.Interfaces;
using Gallelio.InspectR.Converters;
using Gallelio.InspectR.Extensions;
using Gallelio.InspectR.Providers;
using Gallelio.InspectR.Models;
using Gallelio.InspectR.Models.Realm;
using Gallelio.InspectR.Providers.Interfaces;
using Gallelio.InspectR.UI.Controls.Order;
using Gallelio.InspectR.UI.Controls.Order.Consumables;
using Gallelio.InspectR.Utility;
using Gallelio.InspectR.Utility.Resources;
using Gallelio.InspectR.Utility.UI;
using Gallelio.InspectR.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallelio.InspectR.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderPage : ContentPage, IDisposable, IPushedPopped
    {
        #region Initialization
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await this.DisableWhile(async () =>
            {
                LoadUserPreferences();
                SizePhotoButtons();

                var realm = await Service<IRealmProvider>().NewInstanceAsync();
                // A single loading message is opened here and hidden once at the end, after the
                // switch. A branch that swaps the message must hide the old one first and store
                // the new one in alert.
                var alert = await Service<IPlatformMessageService>().ShowLoadingMessageAsync("Checking for new order data...");

                Model = new OrderPageViewModel
                {
                    Order = realm.GetOrder(OrderID)
                };
                // Each branch sets Model.State, which decides what the page shows. Any order state
                // not listed here leaves Model.State at its default.
                switch (Order.State)
                {
                    case OrderState.Pending:
                        Model.State = OrderPageState.Loading;

                        // The full order is fetched only once the server reports it ready. Until
                        // then the page stays in Loading, and a later visit to the page checks
                        // again.
                        if (await Service<IInspectrApiClient>().CheckOrderIsReadyAsync(Model.Order))
                        {
                            // The "checking" message is closed before the "loading" message opens,
                            // so two messages are never open at once.
                            await Service<IPlatformMessageService>().HideLoadingMessageAsync(alert);
                            alert = await Service<IPlatformMessageService>().ShowLoadingMessageAsync("Loading order data...");

                            switch (await Service<IInspectrApiClient>().LoadOrderAsync(Model.Order))
                            {
                                case OrderRefreshResult.Ready:
                                    // Other listeners learn that this order's local data changed,
                                    // keyed by OrderID, before the page shows it as ready.
                                    MessagingCenter.Send<OrderPlatform, int>(NativePlatform, MessageIDs.OrderChangedMessageID, Model.Order.OrderID);
                                    Model.State = OrderPageState.Ready;
                                    break;

                                // A partial load keeps the page in Loading rather than showing
                                // incomplete data as ready.
                                case OrderRefreshResult.NotComplete:
                                    Model.State = OrderPageState.Loading;
                                    break;

                                case OrderRefreshResult.Error:
                                    await Service<IPlatformMessageService>().DisplayAlertAsync("", "An error occurred retrieving the order from the server.", "OK");
                                    Model.State = OrderPageState.Error;
                                    break;
                            }
                        }
                        else
                        {
                            await Service<IPlatformMessageService>().HideLoadingMessageAsync(alert);
                            Model.State = OrderPageState.Loading;
                        }
                        break;

                    case OrderState.Partial:
                    case OrderState.Complete:
                        // Order data is already stored locally, so no server call is made and
                        // listeners are told about it straight away.
                        MessagingCenter.Send<OrderPlatform, int>(NativePlatform, MessageIDs.OrderChangedMessageID, Model.Order.OrderID);
                            Model.State = OrderPageState.Ready;
                        break;

                    case OrderState.Error:
                        await Service<IPlatformMessageService>().DisplayAlertAsync("", "There was an error retrieving order.  Please contact the office for more info.", "OK");
                        Model.State = OrderPageState.Error;
                        break;

                    // An order left in Uploading is submitted again each time the page appears.
                    case OrderState.Uploading:
                        Model.State = OrderPageState.Uploading;

                        switch(await  Service<IInspectrApiClient>().SubmitOrderAsync(Model.Order))
                        {
                            case OrderSubmissionResult.Success:
                                Model.State = OrderPageState.Submitted;
                                break;

                            // A failed submission drops back to Ready so the inspector can edit
                            // and submit again.
                            case OrderSubmissionResult.Error:
                                await Service<IPlatformMessageService>().DisplayAlertAsync("", "An error occurred submitting your order to the server. Please try again.", "OK");
                                Model.State = OrderPageState.Ready;
                                break;
                        }
                        break;

                    case OrderState.Submitted:
                        Model.State = OrderPageState.Submitted;
                        break;
                }
                await Service<IPlatformMessageService>().HideLoadingMessageAsync(alert);
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The order is cleared before the view model. Dispose below removes the Resources
            // dictionary that stores the model.
            Model.Order = null;
            Model = null;
            if (ChecklistSwipeView != null)
                ChecklistSwipeView?.Dispose();
            Dispose();
            GC.Collect(1);

        }

        public void Dispose()
        {
            // The page has no finalizer work, so finalization is skipped after the resources are
            // cleared.
            GC.SuppressFinalize(this);
            Content = null;
            // The view model lives in Resources, so clearing it also drops the bound model. Any
            // binding read after this point no longer finds an order.
            Resources.Clear();
            Resources = null;
        }

        private void LoadUserPreferences()
        {
            // The Text view type chooses the text-only checklist layout. Every other value,
            // including missing preferences, chooses the image layout.
            if (App.UserPreferences != null && App.UserPreferences.PhotoViewType == (PhotoViewType.Text))
            {
                SetListImageType(Model.State, true);
            }
            else
            {
                SetListImageType(Model.State, false);
            }
        }

        private void SizePhotoButtons()
        {
            // The text height is the default. The thumbnail height is used only when the
            // preference is Picture.
            var height = Constants.FormDimensions.PhotoButtonHeightWithText;
            if (App.UserPreferences != null && App.UserPreferences.PhotoViewType == (PhotoViewType.Picture))
                height = Constants.FormDimensions.PhotoButtonHeightWithThumbnail;

            Model.PhotoButtonWidth = Constants.FormDimensions.PhotoButtonWidth;
            Model.PhotoButtonHeight = height;
        }

        /// <summary>
        /// 50 units of the stack width are reserved, and the rest goes to the label column. For
        /// example, a width of 350 gives a label width of 300.
        /// </summary>
        private void CalculateWidth()
        {
            // Bounds.Width is used first and Width is the fallback. If both are 0, as before
            // layout, labelWidth keeps its last value, which starts as Auto.
            if (stack1.Bounds.Width > 0)
            {
                labelWidth = new GridLength(stack1.Bounds.Width - 50, GridUnitType.Absolute);
            }
            else
            {
                if (stack1.Width > 0)
                {
                    labelWidth = new GridLength(stack1.Width - 50, GridUnitType.Absolute);
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The view model is stored in the page's Resources under modelResourceKey so that XAML can
        /// bind to it as a resource. A missing or differently typed entry reads as null.
        /// </summary>
        private OrderPageViewModel Model
        { 
            get => Resources[modelResourceKey] as OrderPageViewModel;
            set => Resources[modelResourceKey] = value; 
        }

        #endregion

        #region Model Bindingable Properties

        #region About Tab

        private GridLength labelWidth = GridLength.Auto;
        public GridLength LabelWidth => labelWidth;

        public IList<Supplement> Supplements =>
            Model.Order.Flags.SupplementsOrdered;

        /// <summary>
        /// The order is counted as having supplements only when at least one was ordered.
        /// </summary>
        public bool HasSupplements =>
            Model.Order.Flags.SupplementsOrdered.Count > 0;

        public bool HasInspectorNotes =>
            Model.Order.HasInspectorNotes;

        public string InspectorNotes
        {
            get => Model.Order.InspectorNotes;
            set => Model.Order.InspectorNotes = value;
        }

        public bool HasSpecialInstructions =>
            Model.Order.HasSpecialInstructions;

        public string SpecialInstructions
        {
            get => Model.Order.SpecialInstructions;
            set => Model.Order.SpecialInstructions = value;
        }

        public bool HasAccountInstructions =>
            Model.Order.HasAccountInstructions;

        public string AccountInstructions
        {
            get => Model.Order.AccountInstructions;
            set => Model.Order.AccountInstructions = value;
        }

        public string AgentName
        {
            get => Model.Order.Agent?.Name;
            set => Model.Order.Agent.Name = value;
        }

        public string AgentOffice
        {
            get => Model.Order.Agent?.Name;
            set => Model.Order.Agent.Name = value;
        }

        public string AgentPhone
        {
            get => Model.Order.Agent?.PhoneNumber;
            set => Model.Order.Agent.PhoneNumber = value;
        }

        /// <summary>
        /// This uses the null-conditional operator, so it gives null once Model has been cleared on
        /// disappearing.
        /// </summary>
        public EventCommand PhoneNumberCommand => Model?.PhoneNumberCommand;

        public string AgentMobile
        {
            get => Model.Order.Agent?.PhoneNumber;
            set => Model.Order.Agent.PhoneNumber = value;
        }
        #endregion About Tab

        public double PhotoButtonWidth
        {
            get => Model.PhotoButtonWidth;
            set => Model.PhotoButtonWidth = value;
        }

        public double PhotoButtonHeight
        {
            get => Model.PhotoButtonHeight;
            set => Model.PhotoButtonHeight = value;
        }

        #endregion

        #region Other Bindable Properties

        public int OrderPhotoCount =>
            Model.Order.Photos.Count;

        public bool IsOrderReady =>
            Model.IsOrderReady;

        #endregion

        #region Events

        private async void OnChecklistPhotoTaken(object sender, EventArgs ea)
        {
            await this.DisableWhile(async () =>
            {
                if (sender is PhotoButton photoButton)
                {
                    var order = Model.Order;
                    var label = photoButton.Label;

                    // A label with no main photo goes straight to the camera. Once it has one, the
                    // tap opens the label's photo list instead.
                    if (label.MainPhoto == null)
                    {
                        Log.Activity(nameof(OrderPage), $"About to take first photo for \"{label.Name}\"");

                        await PhotoService.TakePhotoAsync(order, label, this);
                    }
                    else
                    {
                        // The list shows only this label's photos, so photo label names are
                        // hidden. ForLabel ties photos taken from that page to the same label.
                        var photosPage = new PhotosPage
                        {
                            Order = order,
                            Photos = label.Photos,
                            Title = $"{label.Name} Photos",
                            ShowPhotoLabelNames = false,
                            ForLabel = label
                        };

                        // A tap on a photo in the list opens it full screen on top of the list
                        // page.
                        photosPage.PhotoTapped += (s, ev) =>
                        {
                            AsyncHelper.SafeAsyncVoid(async () =>
                            {
                                var photo = ev.OrderPhoto;

                                var photoViewer = new PhotoViewer
                                {
                                    ImageSource = (ImageSource)ImageSourceConverter.ConvertImageSource(photo.ImageSource),
                                    Title = photo.FilePath == null ? "Uploaded Photo" : Path.GetFileName(photo.FilePath)
                                };

                                await Navigation.PushAsync(photoViewer);
                            }, false);
                        };

                        await Navigation.PushAsync(photosPage);
                    }
                }
            });
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// The "/issuesPage" route is resolved through Shell navigation and must be registered
        /// under that name.
        /// </summary>
        private async void OnIssueButtonClicked(object sender, EventArgs e)
        {
            await Shell.Current.GoToAsync("/issuesPage");
        }
        #endregion
    }
}
