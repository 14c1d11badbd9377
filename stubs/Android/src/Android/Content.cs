// Stands in for android.content (Context's services, ContentResolver over the MediaStore, ContentValues, Intent,
// dialog interfaces), android.content.pm.Permission, android.content.res.ColorStateList, android.provider
// (MediaStore, Settings.Secure), android.telephony and android.app.KeyguardManager, on the device folder.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Runtime;
using Java.Util.Concurrent;

namespace Android.Content
{
    public abstract partial class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";
        public const string KeyguardService = "keyguard";
        public const string TelephonyService = "phone";

        public virtual ContentResolver ContentResolver => ContentResolver.Instance;

        public virtual Java.IO.File FilesDir => new Java.IO.File(Android.App.Application.FilesPath);

        public virtual IExecutor MainExecutor { get; } = new MainThreadExecutor();

        /// <summary>The system services the app asks for; null for a name the phone has no service for.</summary>
        public virtual Java.Lang.Object GetSystemService(string name) => name switch
        {
            InputMethodService => Android.Views.InputMethods.InputMethodManager.Instance,
            KeyguardService => Android.App.KeyguardManager.Instance,
            TelephonyService => Android.Telephony.TelephonyManager.Instance,
            _ => null
        };

        /// <summary>A call intent dials (CALL_PHONE needed); anything else is shown as the activity it would open.</summary>
        public virtual void StartActivity(Intent intent)
        {
            if (intent.Action == Intent.ActionCall && intent.Data?.Scheme == "tel")
            {
                if (DeviceFolder.IsDenied(Manifest.Permission.CallPhone))
                    throw new Java.Lang.SecurityException("Permission Denial: starting Intent { act=android.intent.action.CALL } requires android.permission.CALL_PHONE");
                Android.Telephony.TelephonyManager.Dial(intent.Data.SchemeSpecificPart);
                return;
            }
            // Other intents are only printed here, whereas Android would start the matching
            // activity or throw ActivityNotFoundException when none matches.
            DeviceFolder.Show("activity", $"{intent.Action} {intent.Data}");
        }

        private sealed class MainThreadExecutor : Java.Lang.Object, IExecutor
        {
            public void Execute(Java.Lang.IRunnable command) => new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(command.Run);
        }
    }

    public sealed class ContentValues : Java.Lang.Object
    {
        internal Dictionary<string, object> Values { get; } = new Dictionary<string, object>();

        public void Put(string key, string value) => Values[key] = value;

        public void Put(string key, int value) => Values[key] = value;
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionCall = "android.intent.action.CALL";

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; }

        public Android.Net.Uri Data { get; }
    }

    public interface IDialogInterface
    {
    }

    public interface IDialogInterfaceOnClickListener
    {
        void OnClick(IDialogInterface dialog, int which);
    }

    /// <summary>The media provider of the phone: an image row is a file in the device folder's gallery/; while
    /// IsPending is 1 the file is hidden (".pending-" name) until an update clears it.</summary>
    public class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instance = new ContentResolver();

        private readonly Dictionary<string, string> rows = new Dictionary<string, string>();

        public Android.Net.Uri Insert(Android.Net.Uri url, ContentValues values)
        {
            // Throws a plain Java exception, whereas Android's resolver throws
            // IllegalArgumentException for a URL that no provider handles.
            if (!url.ToString().StartsWith("content://media/") || !values.Values.TryGetValue(Provider.MediaStore.IMediaColumns.DisplayName, out object name))
                throw new Java.Lang.Exception("Unknown URL " + url);
            string gallery = Directory.CreateDirectory(DeviceFolder.Combine("gallery")).FullName;
            string file = Path.Combine(gallery, (string)name);
            for (int i = 1; File.Exists(file); i++)
                file = Path.Combine(gallery, $"{Path.GetFileNameWithoutExtension((string)name)} ({i}){Path.GetExtension((string)name)}");
            if (values.Values.TryGetValue(Provider.MediaStore.IMediaColumns.IsPending, out object pending) && (int)pending == 1)
                file = Path.Combine(gallery, ".pending-" + Path.GetFileName(file));
            File.WriteAllBytes(file, new byte[0]);
            lock (rows)
            {
                var uri = Android.Net.Uri.Parse($"{url}/{rows.Count + 1}");
                rows[uri.ToString()] = file;
                return uri;
            }
        }

        public Stream OpenOutputStream(Android.Net.Uri uri) => new FileStream(RowFile(uri), FileMode.Create);

        /// <summary>
        /// The where clause and selection arguments are ignored and 1 is always returned, whereas
        /// Android returns the number of rows the update matched.
        /// </summary>
        public int Update(Android.Net.Uri uri, ContentValues values, string where, string[] selectionArgs)
        {
            string file = RowFile(uri);
            if (values.Values.TryGetValue(Provider.MediaStore.IMediaColumns.IsPending, out object pending) && (int)pending == 0
                && Path.GetFileName(file).StartsWith(".pending-"))
            {
                string shown = Path.Combine(Path.GetDirectoryName(file), Path.GetFileName(file).Substring(".pending-".Length));
                File.Move(file, shown);
                lock (rows)
                    rows[uri.ToString()] = shown;
                DeviceFolder.Show("gallery", "saved " + Path.GetFileName(shown));
            }
            return 1;
        }

        private string RowFile(Android.Net.Uri uri)
        {
            lock (rows)
                return rows.TryGetValue(uri.ToString(), out string file) ? file : throw new FileNotFoundException("No entry for " + uri);
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}

namespace Android.Content.Res
{
    public class ColorStateList : Java.Lang.Object
    {
        private readonly int[][] states;
        private readonly int[] colors;

        public ColorStateList(int[][] states, int[] colors)
        {
            this.states = states;
            this.colors = colors;
        }

        public static ColorStateList ValueOf(Android.Graphics.Color color) => new ColorStateList(new[] { new int[0] }, new int[] { color });
    }
}

namespace Android.Provider
{
    public sealed class MediaStore
    {
        public const string VolumeExternal = "external";
        public const string VolumeExternalPrimary = "external_primary";

        public interface IMediaColumns
        {
            public const string DisplayName = "_display_name";
            public const string IsPending = "is_pending";
            public const string MimeType = "mime_type";
            public const string RelativePath = "relative_path";
        }

        public sealed class Images
        {
            public sealed class Media
            {
                public static Android.Net.Uri GetContentUri(string volumeName) => Android.Net.Uri.Parse($"content://media/{volumeName}/images/media");
            }
        }
    }

    public sealed class Settings
    {
        public sealed class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>android_id is made once (16 hex digits) and kept in the device folder.</summary>
            public static string GetString(Android.Content.ContentResolver resolver, string name)
            {
                // Only android_id is known here, whereas Android also returns values for other
                // secure setting names.
                if (name != AndroidId)
                    return null;
                string file = DeviceFolder.Combine("android_id.txt");
                if (!File.Exists(file))
                    File.WriteAllText(file, Guid.NewGuid().ToString("N").Substring(0, 16));
                return File.ReadAllText(file).Trim();
            }
        }
    }
}

namespace Android.Telephony
{
    public enum CallState
    {
        Idle = 0,
        Ringing = 1,
        Offhook = 2
    }

    /// <summary>The phone line: a dialled call is off hook until the host's "hangup".</summary>
    public class TelephonyManager : Java.Lang.Object
    {
        internal static readonly TelephonyManager Instance = new TelephonyManager();

        /// <summary>The number being called, null when idle (for the host's screen).</summary>
        public static string Dialling { get; private set; }

        /// <summary>
        /// Never reports Ringing, because only calls dialled through StartActivity exist in this
        /// stub, whereas Android also reports incoming calls.
        /// </summary>
        public CallState CallState => Dialling == null ? CallState.Idle : CallState.Offhook;

        public static bool HangUp()
        {
            if (Dialling == null)
                return false;
            DeviceFolder.Show("phone", $"Call to {Dialling} ended");
            Dialling = null;
            return true;
        }

        internal static void Dial(string number)
        {
            Dialling = number;
            DeviceFolder.Show("phone", $"Calling {number} (hangup to end)");
        }
    }
}

namespace Android.App
{
    /// <summary>The lock screen: secure, as a phone with a fingerprint is, unless no_fingerprint.txt is in the device folder.</summary>
    public class KeyguardManager : Java.Lang.Object
    {
        internal static readonly KeyguardManager Instance = new KeyguardManager();

        public bool IsKeyguardSecure => !File.Exists(DeviceFolder.Combine("no_fingerprint.txt"));
    }
}
