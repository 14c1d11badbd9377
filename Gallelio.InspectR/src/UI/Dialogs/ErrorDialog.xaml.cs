/*
 * Shows an error with a title and message, and optionally an error id and a Retry option. The view
 * model is the binding context. ShowRetry returns the dialog itself, so it can be called before
 * ShowDialogAsync. Every button and Cancel completes the dialog with a result, and only Retry sets
 * Retry to true.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Gallelio.InspectR.Extensions.Xaml;
using Gallelio.InspectR.Utility;
using Gallelio.InspectR.Utility.UI.Dialogs;
using Gallelio.InspectR.ViewModels.Dialogs;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallelio.InspectR.UI.Dialogs {
	[SuppressMessage("ReSharper", "UnusedMember.Local")]
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ErrorDialog : DialogView<ErrorDialogResult> {
		/// <summary>
		/// Kept so the copy handler can read the id after the dialog opens.
		/// </summary>
		private decimal? errorId;

		public ErrorDialog() {
			InitializeComponent();

			Model = new ErrorDialogViewModel();
			BindingContext = Model;
		}

		public ErrorDialogViewModel Model { get; }

		public Task<ErrorDialogResult>
			ShowDialogAsync(string? title, string? message, decimal? errorId = null) {
			Model.TitleText = title;
			Model.ErrorText = message;
			Model.HasErrorId = errorId.HasValue;

			this.errorId = errorId;

			// Calls the parameterless base overload, which waits for SetResult.
			return ShowDialogAsync();
		}

		public ErrorDialog ShowRetry(bool showRetry = true) {
			Model.ShowRetry = showRetry;
			return this;
		}

		private void OnRetryButtonClicked(object sender, EventArgs e) =>
			SetResult(new ErrorDialogResult { Retry = true });

		private void OnCloseButtonClicked(object sender, EventArgs e) => SetResult(new ErrorDialogResult());

		public override void Cancel() => SetResult(new ErrorDialogResult());

		private void OnCopyErrorIDButtonClicked(object sender, EventArgs e) =>
			AsyncHelper.SafeAsyncVoid(async () => {
				if (!errorId.HasValue) return;

				await Clipboard.SetTextAsync(errorId.ToString());
				// Runs only after the clipboard write finishes, so copying the id also closes the
				// dialog with Retry false.
				SetResult(new ErrorDialogResult());
			});
	}
}
