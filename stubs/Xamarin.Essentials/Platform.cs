// Stands in for Xamarin.Essentials' Platform and MainThread: Platform.Init, called by the activity on the main thread,
// keeps the activity and that thread's SynchronizationContext (the main loop), which MainThread then posts to.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        internal static Thread MainThread { get; private set; }
        internal static SynchronizationContext MainContext { get; private set; }

        /// <summary>The activity given to Init (an Android Context; typed object so this stays free of Android).</summary>
        public static object AppContext { get; private set; }

        public static void Init(object activity, object bundle)
        {
            AppContext = activity;
            MainThread = Thread.CurrentThread;
            MainContext = SynchronizationContext.Current;
        }
    }

    public static class MainThread
    {
        public static bool IsMainThread => Platform.MainThread == Thread.CurrentThread;

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func)
        {
            var done = new TaskCompletionSource<T>();
            void Run()
            {
                try { done.SetResult(func()); }
                catch (Exception e) { done.SetException(e); }
            }
            if (IsMainThread)
                Run();
            else if (Platform.MainContext != null)
                Platform.MainContext.Post(_ => Run(), null);
            else
                throw new InvalidOperationException("Platform.Init was not called on the main thread");
            return done.Task;
        }
    }

    /// <summary>The device folder (environment variable INSPECTR_DEVICE_DIR, default "device"), created on demand.</summary>
    internal static class DeviceFolder
    {
        public static string Path(string name) => System.IO.Path.Combine(
            System.IO.Directory.CreateDirectory(Environment.GetEnvironmentVariable("INSPECTR_DEVICE_DIR") ?? "device").FullName, name);
    }
}
