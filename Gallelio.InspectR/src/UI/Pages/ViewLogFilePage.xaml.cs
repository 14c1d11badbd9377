using System;
using System.IO;
using Gallelio.InspectR.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallelio.InspectR.UI.Pages
{
	/// <summary>
	/// A page that displays the contents of a log file.
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ViewLogFilePage
	{
		private readonly string logFilePath;
		private string logFileContents;

		/// <summary>
		/// Creates a new <see cref="ViewLogFilePage" />.
		/// </summary>
		public ViewLogFilePage(string logFilePath)
		{
			this.logFilePath = logFilePath;
			// Set before InitializeComponent so the compiled bindings to Title and LogFileContents
			// resolve against this page.
			BindingContext = this;

			InitializeComponent();
		}
		
		/// <summary>
		/// Gets or sets the contents of the log file being viewed.
		/// </summary>
		public string LogFileContents
		{
			get => logFileContents;
			set
			{
				logFileContents = value; 
				// Tells the bound label to refresh, since the contents arrive after the page is
				// shown.
				OnPropertyChanged(nameof(LogFileContents));
			}
		}

		protected override void OnAppearing()
		{
			AsyncHelper.SafeAsyncVoid(async () =>
			{
				base.OnAppearing();
				IsBusy = true;

				try
				{
					// Open the file as shared read to avoid any access issues
					await using var logFile = File.Open(logFilePath, FileMode.Open,
						FileAccess.Read, FileShare.Read);
					using var streamReader = new StreamReader(logFile);
					// The whole file becomes one string, so an empty file shows an empty label.
					LogFileContents = await streamReader.ReadToEndAsync();
				}
				finally
				{
					IsBusy = false;
				}
			}, false);
		}

		/// <summary>
		/// The page is shown modally, so the close button pops it off the modal stack.
		/// </summary>
		private void OnCancelClicked(object sender, EventArgs e)
		{
			AsyncHelper.SafeAsyncVoid(() => Navigation.PopModalAsync(), false);
		}
	}
}
