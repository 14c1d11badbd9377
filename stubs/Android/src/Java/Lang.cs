// Stands in for the Java runtime types Xamarin.Android binds (java.lang, java.io, java.util) and the Android.Runtime
// helpers generated code calls; plus the device folder (INSPECTR_DEVICE_DIR) that the device stand-ins read and write.
using System;
using System.IO;
using System.Threading;

namespace Java.Lang
{
    /// <summary>A Java peer. Dispose leaves the object usable, as re-fetching a peer does on Android.</summary>
    public class Object : IDisposable
    {
        private static long lastHandle;

        public Object() => Handle = new IntPtr(Interlocked.Increment(ref lastHandle));

        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) => Handle = handle;

        public IntPtr Handle { get; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public interface ICharSequence
    {
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string value;

        public String(string value) => this.value = value;

        public override string ToString() => value;
    }

    public interface IRunnable
    {
        void Run();
    }

    public class Runnable : Object, IRunnable
    {
        private readonly Action action;

        public Runnable(Action action) => this.action = action;

        public void Run() => action();
    }

    public class Exception : System.Exception
    {
        public Exception(string message) : base(message) { }
    }

    public class SecurityException : Exception
    {
        public SecurityException(string message) : base(message) { }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) => AbsolutePath = Path.GetFullPath(path);

        public string AbsolutePath { get; }
    }
}

namespace Java.Util
{
    /// <summary>Marker interface of java.util (the Android head imports the namespace).</summary>
    public interface IEventListener
    {
    }
}

namespace Java.Util.Concurrent
{
    public interface IExecutor
    {
        void Execute(Java.Lang.IRunnable command);
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }

    public static class ResourceIdManager
    {
        /// <summary>Resource ids are the designer's constants here: there is no library resource table to merge.</summary>
        public static void UpdateIdValues()
        {
        }
    }

    /// <summary>The phone's own storage: INSPECTR_DEVICE_DIR, default "device" under the current directory.</summary>
    internal static class DeviceFolder
    {
        public static string Path => Directory.CreateDirectory(System.IO.Path.GetFullPath(
            System.Environment.GetEnvironmentVariable("INSPECTR_DEVICE_DIR") ?? "device")).FullName;

        public static string Combine(string name) => System.IO.Path.Combine(Path, name);

        /// <summary>A permission is granted unless denied.txt names it.</summary>
        public static bool IsDenied(string permission)
        {
            string denied = Combine("denied.txt");
            return File.Exists(denied) && Array.Exists(File.ReadAllLines(denied), line => line.Trim() == permission);
        }

        /// <summary>Writes what the phone shows outside the Forms page as one line: "[tag] text".</summary>
        public static void Show(string tag, string text) => Console.Out.WriteLine($"[{tag}] {text}");
    }
}
