/*
 * Lists the file names in the app's log directory, opens a chosen file in a modal viewer page, and
 * deletes every log file after the user confirms. The list reloads when the page appears, on
 * pull-to-refresh and after a delete, reading the directory on a background thread and publishing
 * the names through the bound LogFiles property. Event handlers hand their async work to
 * AsyncHelper.SafeAsyncVoid, and refresh and navigation run inside DisableWhile.
 */
namespace Gallelio.InspectR.UI.Pages {
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Threading.Tasks;
	using Extensions;
	using IoC;
	using Services.Abstract;
	using Utility;
	using Xamarin.Essentials;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BrowseLogsPage : ContentPage {
		private List<string> logFiles;
		private bool isRefreshing;

		public BrowseLogsPage() {
			// The page is its own binding source, so the XAML bindings resolve LogFiles and
			// IsRefreshing here.
			BindingContext = this;
			InitializeComponent();
		}

		private FileSystemService FileSystem => Dependency.For<FileSystemService>();

		private IToastService Toasts => Dependency.For<IToastService>();

		public List<string> LogFiles {
            get => logFiles;
			set {
                logFiles = value;
                OnPropertyChanged();
            }
		}

		public bool IsRefreshing {
            get => isRefreshing;
			set {
                isRefreshing = value;
                OnPropertyChanged();
            }
		}

		protected override void OnAppearing() {
			AsyncHelper.SafeAsyncVoid(RefreshLogFilesAsync);
		}

		/// <summary>
		/// IsRefreshing is reset in finally so the refresh indicator clears even when the refresh
		/// throws.
		/// </summary>
		private void OnRefresh(object sender, EventArgs e) => AsyncHelper.SafeAsyncVoid(async () => {
            try {
                IsRefreshing = true;
                await RefreshLogFilesAsync();
            } finally {
                IsRefreshing = false;
            }
        });

        private Task RefreshLogFilesAsync() => this.DisableWhile(async () => {
            // Only bare file names are kept; OnLogFileSelected rebuilds the full path by combining
            // each name with the log directory again.
            LogFiles = await Task.Run(() => Directory
                .EnumerateFiles(FileSystem.LogFileDirectory)
                .Select(Path.GetFileName)
                .ToList());
        });

        private void OnLogFileSelected(object sender, SelectedItemChangedEventArgs e) => AsyncHelper.SafeAsyncVoid(async () => {
            if (!(sender is ListView listView)) return;
            if (!(e.SelectedItem is string logFileName)) return;

            await this.DisableWhile(async () => {
                // Clearing the selection lets the same file be opened twice; the resulting null
                // selection event stops at the string check above.
                listView.SelectedItem = null;

                var viewLogFilePage = new ViewLogFilePage(Path.Combine(FileSystem.LogFileDirectory, logFileName)) {
                    Title = logFileName
                };

                await Navigation.PushModalAsync(viewLogFilePage.AsNavigationPage());
            });
        });

        private void OnDeleteAllLogFilesTapped(object sender, EventArgs e) => AsyncHelper.SafeAsyncVoid(async () => {
            var confirmed = await DisplayAlert(
                "Delete All Log Files",
                "Are you sure you want to delete all log files? This cannot be undone.",
                "Delete",
                "Cancel");

            if (!confirmed) return;

            // Deletion runs on a thread-pool thread while an activity message is shown.
            int deletedCount = await this.WithActivityMessageAsync("Deleting log files...", () => Task.Run(DeleteLogFilesAsync));

            Toasts.ShowToast($"{deletedCount} log files deleted", ToastLength.Short);

            await RefreshLogFilesAsync();
        });

        private async Task<int> DeleteLogFilesAsync() {
            int deleted = 0;

            foreach (string file in Directory.EnumerateFiles(FileSystem.LogFileDirectory)) {
                // Files that TryDelete cannot remove are skipped and not counted, so if one of
                // four files fails the toast reports 3.
                if (FileUtility.TryDelete(file)) {
                    deleted++;
                }
                await Task.Yield();
            }

            return deleted;
        }
	}
}
