/*
 * Sets up the application root: logging, a global error handler, background tasks, the image
 * loader and the login page, following the platform lifecycle. The constructor stores the injected
 * services and subscribes to error events. OnStart starts the background tasks and shows the login
 * page, OnResume restarts the tasks and checks the session, and OnSleep stops the tasks; each also
 * notifies the current page if it handles app events. Errors are always logged and, unless
 * suppressed, reported and shown in a dialog without being awaited.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using FFImageLoading;
using FFImageLoading.Config;
using Humanizer;
using Microsoft.Extensions.Options;
using Nito.AsyncEx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Gallelio.InspectR.Extensions;
using Gallelio.InspectR.IoC;
using Gallelio.InspectR.Options;
using Gallelio.InspectR.Services;
using Gallelio.InspectR.Services.Abstract;
using Gallelio.InspectR.Services.BackgroundTasks;
using Gallelio.InspectR.Services.Network;
using Gallelio.InspectR.UI.Pages;
using Gallelio.InspectR.Utility;
using Application = Xamarin.Forms.Application;
using Log = Gallelio.InspectR.Utility.Log;

namespace Gallelio.InspectR
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class App : Application
  {
    #region Private Fields

    private readonly GeneralOptions generalOptions;
    private readonly BackgroundTasksService backgroundTasks;
    private readonly FileSystemService fileSystem;
    private readonly SessionService sessionService;

    #endregion

    #region Public Constructors

    public App(
        IOptions<GeneralOptions> generalOptions,
        ILogService logService,
        AppErrorHandler errorHandler,
        BackgroundTasksService backgroundTasks,
        FileSystemService fileSystem,
        SessionService sessionService
    )
    {
      this.generalOptions = generalOptions.Value;
      this.backgroundTasks = backgroundTasks;
      this.fileSystem = fileSystem;
      this.sessionService = sessionService;

      InitializeComponent();

      // Static Log calls, including those in OnAppError, go through this injected service from
      // here on.
      Log.SetLogService(logService);

      // On Android the window resizes when the soft keyboard opens, so inputs near the bottom stay
      // visible.
      On<Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);

      errorHandler.OnError += OnAppError;
    }

    #endregion

      #region Private Methods

    private void OnAppError(string source, AppErrorEventArgs e)
    {
      Exception exception = e.Exception;
      
      if (exception == null)
      {
        Log.Error(source ?? "App", "A global application error was caught, but no exception information was present.");
        return;
      }

      // If an originating stack trace was stored under this data key, it is logged first, ahead of
      // the exception text.
      if (exception.Data.TryGetValueAs("OriginatingStackTrace", out System.Diagnostics.StackTrace originatingStackTrace))
        Log.Error(source ?? "App", $"A global application error was caught from:\n{originatingStackTrace}");
      else
        Log.Error(source ?? "App", "A global application error was caught:");

      Log.Error(source ?? "App", exception.ToString());

      // Only display an error dialog if not specified to be suppressed..
      if (!e.SuppressErrorDialog)
      {
        // Reporting is fire-and-forget, so the error handler returns without waiting on it.
        ErrorUtility.ReportErrorAsync(exception).Ignore();

        // The local function catches failures in showing the dialog and logs them, so they are not
        // lost as unobserved exceptions.
        async Task displayErrorMessageAsync()
        {
          try
          {
            await ErrorUtility.ShowErrorMessageAsync(exception);
          }
          catch (Exception ex)
          {
            Log.Error(source ?? "App", $"An exception occurred while attempting to display an error message:");
            Log.Error(source ?? "App", ex.ToString());
          }
        };

        displayErrorMessageAsync().Ignore();
      }
    }

    #endregion

      #region Protected Methods

    #region Overrides of Application

    protected override void OnStart()
    {
      base.OnStart();

      Log.Activity("AppStartup", $"InspectR {generalOptions.AppVersion} started at {DateTime.Now:G}");
      Log.Activity("AppStartup", $"Device information: {DeviceInfoUtility.DeviceModelString}");
      Log.Activity("AppStartup", $"OS information: {DeviceInfoUtility.OsVersionString}");

      // Tasks are registered by type before StartTasks runs them; OnResume and OnSleep later
      // restart and stop the same set.
      backgroundTasks.RegisterTask<CleanupLogFilesTask>();
      backgroundTasks.RegisterTask<CleanupPhotosTask>();
      backgroundTasks.RegisterTask<SessionKeepAliveTask>();
      backgroundTasks.StartTasks();

      // Images are fetched through the authorized handler and cached on disk for seven days in the
      // app's image cache directory.
      ImageService.Instance.Initialize(new Configuration
      {
        HttpClient = new HttpClient(Dependency.For<AuthorizedHttpClientHandler>()),
        DiskCachePath = fileSystem.ImageCacheDirectory,
        DiskCacheDuration = TimeSpan.FromDays(7)
      });

      // The login page is wrapped in a navigation page, so the notification on the next line
      // reaches it.
      MainPage = new LoginPage().AsNavigationPage();

      (this.GetCurrentPage() as IApplicationEventHandler)?.OnAppStart();
    }

    protected override void OnResume()
    {
      // The async lambda lets this void override await the session check.
      AsyncHelper.SafeAsyncVoid(async () =>
      {
        base.OnResume();

        backgroundTasks.StartTasks();

        // The session is checked after the tasks restart and before the page is notified, so the
        // page's resume handler sees the updated session state.
        await sessionService.CheckSessionAsync();

        (this.GetCurrentPage() as IApplicationEventHandler)?.OnAppResume();
      });
    }

    protected override void OnSleep()
    {
      base.OnSleep();

      (this.GetCurrentPage() as IApplicationEventHandler)?.OnAppSleep();

      // Tasks stop only after the page has handled sleep.
      backgroundTasks.StopTasks();
    }

    #endregion

      #endregion
  }
}
