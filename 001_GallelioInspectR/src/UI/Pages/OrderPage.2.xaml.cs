using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Gallelio.InspectR.Extensions;
using Gallelio.InspectR.Models.Realm;
using Gallelio.InspectR.Services;
using Gallelio.InspectR.Services.Abstract;
using Gallelio.InspectR.Utility;
using Gallelio.InspectR.Utility.UI;
using Gallelio.InspectR.ViewModels;

namespace Gallelio.InspectR.UI.Pages
{
	public partial class OrderPage : IPushedPopped
	{
        #region Inspector Notes

        private void OnInspectorNotesAction(object sender, EventArgs e)
        {
            AsyncHelper.SafeAsyncVoid(async () =>
			{
				var notesPage = new InspectorNotesPage(Model.Order);
                await Navigation.PushModalAsync(notesPage.AsNavigationPage());
            });
        }

        private void OnInspectorNotesLongPress(object sender, EventArgs e)
        {
            AsyncHelper.SafeAsyncVoid(async () =>
			{
				// Blank or missing notes leave the clipboard unchanged and give no haptic or
				// toast.
				if (string.IsNullOrWhiteSpace(Model.Order?.InspectorNotes))
					return;

				await Clipboard.SetTextAsync(Model.Order.InspectorNotes);

				Haptics.PerformLongPress();

				Toasts.ShowToast("Inspector notes copied to clipboard", ToastLength.Short);
			}, shouldSchedule: true);
        }

		#endregion

        #region Photo Uploading

        private void OnUploadButtonClicked(object sender, EventArgs e)
		{
			AsyncHelper.SafeAsyncVoid(async () =>
			{
				// Checked before any prompt, so the user is not asked to confirm an upload that
				// cannot start.
				if (Connectivity.NetworkAccess != NetworkAccess.Internet)
				{
					await DisplayAlert("Internet Connection Required", "It appears your device is not connected to the internet, or your connection is unreliable. Photos cannot be uploaded without a working internet connection.", "OK");
					return;
				}

				var photoCount = Model.Order.Photos.Count(p => !p.HasBeenUploaded);
				
                var msg = $"Are you sure you want to upload {photoCount} photos for this order?";

				// Each required label counts only the photos it still lacks; Math.Max keeps a
				// label holding extra photos from offsetting another. Example: labels needing 3
				// and 1 with 1 and 4 photos give 2 + 0 = 2, not -1.
				var missingReqLabelCountTotal = Model.Order.PhotoLabels
														   .Where(i => i.Required)
														   .Sum(i => Math.Max(0, i.RequiredCount - i.Photos.Count()));

				if (missingReqLabelCountTotal == 1)
				{
					msg += $"\n\nNote: there is still 1 required photo that has not been taken";
				}
				else if (missingReqLabelCountTotal > 1)
				{
					msg += $"\n\nNote: there are still {missingReqLabelCountTotal} required photos that have not been taken";
				}

				var doUpload = await DisplayAlert("Upload Photos", msg, "Upload", "Cancel");

				if (!doUpload)
					return;

				// A false result from the service ends the upload here, so the flow continues only
				// on a true answer.
				var noLowerResPhotos = !await PhotoService.ConfirmUploadIfNeededAsync(this);

				if (noLowerResPhotos)
					return;

				var result = await PhotoService.UploadOrderPhotosAsync(Model.Order, this);

				// An upload that did not complete returns without a message, a log entry or a
				// refresh.
				if (!result.Completed)
					return;

				if (result.Exceptions.Any())
				{
					// The uploaded count is the total minus the failures, e.g. 10 photos with 3
					// exceptions logs "7 of 10".
					Log.Activity(nameof(OrderPage), $"{result.TotalPhotos - result.Exceptions.Count} of {result.TotalPhotos} photos were uploaded for order \"{Model.Order.ConfirmationCode}\"");

					await DisplayAlert("Error", $"{result.Exceptions.Count} out of {result.TotalPhotos} photos failed to upload", "OK");
				}
				else
				{
					Log.Activity(nameof(OrderPage), $"{result.TotalPhotos} photos were uploaded for order \"{Model.Order.ConfirmationCode}\"");
					
					await DisplayAlert("Success", $"{result.TotalPhotos} photos were successfully uploaded", "OK");
				}

				// The photo list is reloaded only after a completed upload, so its upload state is
				// current after success or partial failure.
				RefreshOrderPhotos();
			});

		}

		#endregion
	}
}
