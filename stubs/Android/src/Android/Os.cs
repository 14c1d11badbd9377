// Stands in for android.os (Build, Process, Environment, CancellationSignal, IBinder), android.net.Uri,
// android.util.Log, android.text, and the constant tables Android.Manifest and Android.Resource.
using System;

namespace Android
{
    public sealed class Manifest
    {
        public sealed class Permission
        {
            public const string CallPhone = "android.permission.CALL_PHONE";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string UseBiometric = "android.permission.USE_BIOMETRIC";
            public const string UseFingerprint = "android.permission.USE_FINGERPRINT";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    public sealed class Resource
    {
        public sealed class Attribute
        {
            public const int StateFocused = 16842908;
            public const int StateEnabled = 16842910;
            public const int StatePressed = 16842919;
        }
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        O = 26,
        P = 28,
        Q = 29
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The device's API level: INSPECTR_SDK_INT, default 30.</summary>
            public static BuildVersionCodes SdkInt =>
                (BuildVersionCodes)int.Parse(System.Environment.GetEnvironmentVariable("INSPECTR_SDK_INT") ?? "30");
        }
    }

    public static class Environment
    {
        /// <summary>
        /// Settable in this stub; in Android, DirectoryPictures is a fixed constant.
        /// </summary>
        public static string DirectoryPictures { get; set; } = "Pictures";
    }

    public static class Process
    {
        /// <summary>What ending this process does; tests that run the app in-process replace it.</summary>
        public static Action Killed { get; set; } = () => System.Environment.Exit(0);

        public static int MyPid() => System.Diagnostics.Process.GetCurrentProcess().Id;

        /// <summary>
        /// In this stub, any pid other than this process's own is ignored, unlike Android, which
        /// sends the kill signal to that process when the caller is allowed to kill it.
        /// </summary>
        public static void KillProcess(int pid)
        {
            if (pid == MyPid())
                Killed();
        }
    }

    public interface IBinder
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }

    public class CancellationSignal : Java.Lang.Object
    {
        private Action onCancel;

        public bool IsCanceled { get; private set; }

        public void Cancel()
        {
            if (IsCanceled)
                return;
            IsCanceled = true;
            onCancel?.Invoke();
        }

        /// <summary>Like setOnCancelListener: runs at once when already cancelled.</summary>
        internal void SetOnCancel(Action action)
        {
            onCancel = action;
            if (IsCanceled)
                action();
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string uriString;

        private Uri(string uriString) => this.uriString = uriString;

        public static Uri Parse(string uriString) => new Uri(uriString);

        public string Scheme => uriString.Contains(":") ? uriString.Substring(0, uriString.IndexOf(':')) : null;

        public string SchemeSpecificPart => uriString.Substring(uriString.IndexOf(':') + 1);

        public override string ToString() => uriString;
    }
}

namespace Android.Util
{
    /// <summary>Logcat: each line goes to the console as "[log] D/tag: message".</summary>
    public static class Log
    {
        public static int Verbose(string tag, string msg) => Write("V", tag, msg);

        public static int Debug(string tag, string msg) => Write("D", tag, msg);

        public static int Info(string tag, string msg) => Write("I", tag, msg);

        public static int Warn(string tag, string msg) => Write("W", tag, msg);

        public static int Error(string tag, string msg) => Write("E", tag, msg);

        private static int Write(string priority, string tag, string msg)
        {
            string line = $"{priority}/{tag}: {msg}";
            Android.Runtime.DeviceFolder.Show("log", line);
            return line.Length;
        }
    }
}

namespace Android.Text
{
    /// <summary>Input types of text fields (the Android head imports the namespace).</summary>
    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 1
    }
}
