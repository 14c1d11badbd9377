// Stands in for android.app.Application and Xamarin.Android's main-thread SynchronizationContext: the app's context,
// and its files folder in the data folder the host is given (environment variable INSPECTR_DATA_DIR, default "appdata").
using System;
using System.IO;
using System.Threading;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public partial class Application : ContextWrapper
    {
        private static readonly SynchronizationContext synchronizationContext = new MainLooperSynchronizationContext();

        public static Context Context { get; private set; }

        /// <summary>Posts to the main thread's loop, so that awaits begun there come back to it.</summary>
        public static SynchronizationContext SynchronizationContext => synchronizationContext;

        /// <summary>The app's files folder (what Context.FilesDir names), created on demand.</summary>
        public static string FilesPath => Directory.CreateDirectory(Path.Combine(
            Path.GetFullPath(System.Environment.GetEnvironmentVariable("INSPECTR_DATA_DIR") ?? "appdata"), "files")).FullName;

        public virtual void OnCreate()
        {
        }

        internal void PerformCreate()
        {
            Context = this;
            OnCreate();
        }

        private sealed class MainLooperSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => new Handler(Looper.MainLooper).Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Looper.MainLooper.IsCurrentThread)
                {
                    d(state);
                    return;
                }
                using var done = new ManualResetEventSlim();
                Exception error = null;
                Post(_ =>
                {
                    try { d(state); }
                    catch (Exception ex) { error = ex; }
                    finally { done.Set(); }
                }, null);
                done.Wait();
                if (error != null)
                    throw error;
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
