using Gallelio.InspectR.Extensions;
using Gallelio.InspectR.IoC;
using Gallelio.InspectR.Models.Helper;
using Gallelio.InspectR.Models.Realm;
using Gallelio.InspectR.Repositories;
using Gallelio.InspectR.Services.Configuration;
using Gallelio.InspectR.Services.EmailService;
using Gallelio.InspectR.UI.Components;
using Gallelio.InspectR.Utility.UI;
using Gallelio.InspectR.Utility.VM;
using Realms.Exceptions;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly:InternalsVisibleTo("InspectR.Android")]
namespace Gallelio.InspectR.UI.Pages
{
    public partial class PhotoDetailsPage : ContentPage, IPushedPopped
	{
        public static readonly BindableProperty OrderProperty =
            BindableProperty.Create(propertyName: "Order",
                                    returnType: typeof(Order),
                                    declaringType: typeof(PhotoDetailsPage),
                                    defaultBindingMode: BindingMode.TwoWay,
                                    propertyChanged: OnOrderPropertyChanged);

        public static readonly BindableProperty LabelSearchTextProperty = BindableProperty.Create(propertyName: "LabelSearchText",
                                                                                              returnType: typeof(string),
                                                                                              declaringType: typeof(PhotoDetailsPage),
                                                                                              defaultBindingMode: BindingMode.TwoWay,
                                                                                              propertyChanged: LabelSearchTextPropertyChanged);

        public PhotoDetailsPage()
        {
            InitializeComponent();
        }

        async Task DeletePhoto()
        {
            var result = await Dialogs.ConfirmAsync("Are you sure you want to delete this photo?",
                "Delete photo?",
                "Yes, Delete",
                Localization.Translate("Cancel"));

            if (result)
            {
                // Captured before SelectedPhoto is cleared, because the delete below still needs
                // the object after the selection is nulled.
                var photoToDelete = SelectedPhoto;

                var photoPosition = Carousel.Position;

                SelectedPhoto = null;

                // Moves the restored position back one slot when earlier photos remain, so the
                // carousel lands on the photo before the deleted one instead of past the end.
                if(Order.Photos.Any() && photoPosition > 0)
                    photoPosition--;

                //Workaround the CarouselView bug that will crash if we don't do this before invoking a long running task.
                Carousel.IsVisible = false;

                // Resetting to 0 before the write keeps the carousel from pointing at an index
                // that no longer exists once the photo is removed from the collection.
                Carousel.Position = 0;

                PhotosRepo.Realm.Write(() =>
                {
                    PhotosRepo.DeletePhoto(photoToDelete);
                });

                //add a wait to enhance the UX of these transitions
                await Task.Delay(SearchDelayMs);
            }
        }

        async void DeletePhoto_Clicked(object sender, EventArgs e)
        {
            await DeletePhoto(); ;
        }

        async void optionsMenu_Tapped(object sender, EventArgs e)
        {
            if(SelectedPhoto != null)
            {
                // Loaded before the action sheet opens, so annotation works on the repository copy
                // of the photo rather than the bound one.
                var localPhoto = PhotosRepo.GetPhotoById(SelectedPhoto.Id);

                var options = new string[]
                {
                    Localization.Translate("Delete Photo"),
                    Localization.Translate("Change Label"),
                    Localization.Translate("Annotate"),
                };

                var res = await Dialogs.ActionSheetAsync(null, Localization.Translate("Cancel"), null, args: options);

                if (res != null)
                {
                    // The answer is compared against the same translated strings used to build the
                    // sheet, so both must stay identical for a choice to be recognised.
                    if(res.EqualsIgnoreCase(Localization.Translate("Delete Photo")))
                    {
                        await DeletePhoto();
                    }
                    else if(res.EqualsIgnoreCase(Localization.Translate("Change Label")))
                    {
                        // The option toggles the popup: it opens when closed and closes when open.
                        // Search text is cleared only when opening, so the list starts unfiltered.
                        bool state = !OptionsPopup.IsPopupActive;

                        if (state)
                            labelSearchEntry.Text = null;

                        OptionsPopup.IsPopupActive = state;
                    }
                    else if(res.EqualsIgnoreCase(Localization.Translate("Annotate")))
                    {
                        var vm = InspectR.IoC.Resolver.Resolve<PhotoAnnotationPageVM>();

                        await vm.TransitionToPageAsync(localPhoto, Order);
                    }
                }
            }
        }

        async void sendPhoto_Tapped(object sender, EventArgs e)
        {

            var realmPhoto = SelectedPhoto;

            if(realmPhoto.HasBeenUploaded)
            {
                await Dialogs.AlertAsync(Localization.Translate("This photo has already been uploaded."), Localization.Translate("Upload Photo"));
            }
            else
            {
                var photo = PhotosRepo.GetPhotoById(SelectedPhoto.Id);

                // The confirmation is only shown when the photo exists in the repository and its
                // file is on disk; otherwise nothing happens and no message is given.
                if(photo != null && File.Exists(photo.FilePathLocation) &&
                    await Dialogs.ConfirmAsync(Localization.Translate("If you upload this photo, further manual modifications will be ignored on the final output."),
                                               Localization.Translate("Upload Photo?"), Localization.Translate("Ok"), Localization.Translate("Cancel")))
                {
                    // The uploaded flag is written before the uploads are queued, so a failure
                    // during queuing still leaves the photo marked as uploaded.
                    PhotosRepo.Realm.Write(() =>
                    {
                        //mark that user has uploaded photo.
                        photo.HasBeenUploaded = true;
                    });

                    // The audio note is queued ahead of the image, and only when the photo carries
                    // one.
                    if (photo.HasChatMessage)
                    {
                        await ApiService.UploadChatAsync(photo.ChatMessage.FilePathLocation, Order, string.Empty);

                        Dialogs.Toast(Localization.Translate("Audio message has been queued!"));
                    }

                    await ApiService.UploadImageAsync(photo.FilePathLocation, Order);

                    // Also set on the selected instance so the page reflects the flag without
                    // reloading the photo.
                    SelectedPhoto.HasBeenUploaded = true;

                    Dialogs.Toast(Localization.Translate("Photo has been queued!"));
                }
            }
        }

        void labelSearchEntry_Text(object sender, TextChangedEventArgs e)
        {
            int count = 0;

            Labels = ConfigManager.CurrentConfig.Config.PhotoLabels.Select(m =>
            {
                var toRet = new SelectableLabel(m.Key)
                {
                    Index = count,
                    Id = m.DisplayOrder,
                    DeactivateCommand = new Command(() =>
                    {
                        SelectedPhoto.Label = null;

                        // Called directly with null arguments to bring every label's Selected flag
                        // back in line with the photo's now empty label.
                        PhotoDetailsPage_OnSelectedIndexChanged(null, default);

                        OptionsPopup.IsPopupActive = false;
                    }),
                    Command = new Command(async m =>
                    {
                        var label = m as SelectableLabel;

                        if (label.Value != null)
                        {
                            var realmLabel = PhotosRepo.GetPhotoLabelById(label.Value.Id);

                            // The label change runs inside a Realm write because ChangeLabel
                            // modifies a managed object; its result becomes the new selection.
                            PhotosRepo.Realm.Write(() =>
                            {
                                SelectedPhoto = PhotosRepo.ChangeLabel(SelectedPhoto, realmLabel);
                            });

                            label.Selected = true;

                            PhotoDetailsPage_OnSelectedIndexChanged(null, default);

                            try
                            {
                                //add a wait to enhance the UX of these transitions
                                await Task.Delay(SearchDelayMs);
                            }
                            finally
                            {
                                // In finally so the popup closes even if the delay is cancelled or
                                // throws.
                                OptionsPopup.IsPopupActive = false;
                            }
                        }
                    }),
                };

                // With no search text every label gets a running index; with text, only labels
                // whose title starts with it (case-insensitively) get one, and the rest get -1.
                if (string.IsNullOrEmpty(LabelSearchText))
                    count++;
                else if (matchSearchFilter(toRet))
                {
                    // Overwrites the index set at construction, so matching labels are numbered 0,
                    // 1, 2 without gaps left by the ones filtered out.
                    toRet.Index = count;

                    count++;
                }
                else
                {
                    toRet.Index = -1;
                }

                return toRet;
            }).ToList();

            // Local function reading LabelSearchText at call time; it is only reached when that
            // text is non-empty, so ToLower is never called on null.
            bool matchSearchFilter(SelectableLabel m) => m.Title.ToLower().StartsWith(LabelSearchText.ToLower());
        }

        void OptionsPopup_OnPopupViewDismissed(object sender, PopupDismissedEventArgs e)
        {
            // Focus goes back to the search entry whenever the popup is dismissed.
            labelSearchEntry.Focus();
        }

        async void viewMap_Clicked(object sender, EventArgs e)
        {
            var vm = InspectR.IoC.Resolver.Resolve<PhotoLocationsPageVM>();

            await vm.TransitionToPageAsync(Order, SelectedPhoto);
        }

        async void PhotoDetailsPage_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            PhotoLabel selectedLabel = null;

            foreach (var label in Labels)
            {
                // Two nulls compare equal here, so with no selected photo or no label, any entry
                // whose Value is null is marked selected.
                var matchedLabel = label.Value?.Id == SelectedPhoto?.Label?.Id;

                if (matchedLabel != label.Selected)
                    label.Selected = matchedLabel;

                if (label.Selected)
                    selectedLabel = label;
            }
        }
    }
}
