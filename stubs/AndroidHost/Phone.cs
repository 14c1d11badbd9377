// Stands in for the phone that runs the app: its main thread with the message loop, the launch of the app's
// MainLauncher activity (OnCreate, OnStart, OnResume), the home key (OnPause, OnStop) and the way back, and the screen
// and finger. Commands are those of the README; Program reads them from stdin, tests call Run and WaitFor.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Acr.UserDialogs;
using Android.App;
using Android.OS;
using Xamarin.Forms.Platform.Android;
using Android.Hardware;
using Android.Telephony;
using Android.Views.InputMethods;
using Application = Android.App.Application;

namespace AndroidHost
{
    public sealed class Phone : IDisposable
    {
        private static readonly StringBuilder output = new StringBuilder();
        private static readonly object outputLock = new object();

        private readonly Instrumentation instrumentation = new Instrumentation();
        private readonly Thread mainThread;
        private readonly Action<string> screenChanged;
        private Handler main;
        private Activity activity;
        private Exception crash;
        private bool inBackground;
        private int outputMark;

        static Phone() => Console.SetOut(new Tee(Console.Out));

        private Phone(Action<string> screenChanged)
        {
            this.screenChanged = screenChanged;
            using var ready = new ManualResetEventSlim();
            mainThread = new Thread(() =>
            {
                Looper.PrepareMainLooper();
                main = new Handler(Looper.MainLooper);
                ready.Set();
                try
                {
                    Looper.Loop();
                }
                catch (Exception ex)
                {
                    crash = ex;
                    Console.WriteLine($"[crash] {ex}");
                }
            }) { Name = "main", IsBackground = true };
            mainThread.Start();
            ready.Wait();
        }

        /// <summary>What the stand-ins wrote outside the page ("[toast] ..." lines and the like) since the last command.</summary>
        public string Output
        {
            get { lock (outputLock) return output.ToString(outputMark, output.Length - outputMark); }
        }

        /// <summary>Starts the app as Android does when its icon is touched; <paramref name="screenChanged"/> gets the screen
        /// each time the page on top changes or a dialog opens or closes.</summary>
        public static Phone Start(Action<string> screenChanged = null)
        {
            var phone = new Phone(screenChanged);
            string launch = phone.OnMain(() =>
            {
                Type launcher = Assembly.Load("InspectR.Android").GetTypes()
                    .SingleOrDefault(type => type.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                    ?? throw new InvalidOperationException("InspectR.Android has no [Activity(MainLauncher = true)] activity");
                phone.instrumentation.CallApplicationOnCreate(new Application());
                FormsScreen.Changed += phone.OnScreenChanged;
                phone.activity = (Activity)Activator.CreateInstance(launcher);
                phone.instrumentation.CallActivityOnCreate(phone.activity, null);
                phone.instrumentation.CallActivityOnStart(phone.activity);
                phone.instrumentation.CallActivityOnResume(phone.activity);
                return null;
            });
            // As on a device, the finger can touch nothing before the first page is drawn.
            DateTime end = DateTime.UtcNow.AddSeconds(10);
            while (launch == null && DateTime.UtcNow < end && (launch = phone.OnMain(() => FormsScreen.PageOnTop == null ? "" : null)) == "")
            {
                launch = null;
                Thread.Sleep(50);
            }
            if (launch != null)
                throw new InvalidOperationException($"The app did not start: {launch}");
            return phone;
        }

        /// <summary>Runs one command; returns the screen (for "screen") or what went wrong, else null.</summary>
        public string Run(string command)
        {
            string[] words = command.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            string verb = words.FirstOrDefault()?.ToLowerInvariant(), rest = words.Length > 1 ? words[1] : "";
            lock (outputLock)
                outputMark = output.Length;
            // A touch lands once the running animations (a dialog sliding in) have ended, as Espresso waits for them.
            SpinWait.SpinUntil(() => !Xamarin.Forms.Forms.Animating, TimeSpan.FromSeconds(2));
            switch (verb)
            {
                case null:
                    return null;
                case "screen":
                    return Screen();
                case "tap":
                    return OnMain(() => Finger.Tap(FormsScreen.PageOnTop, rest));
                case "pull":
                    return OnMain(() => Finger.Pull(FormsScreen.PageOnTop, rest));
                case "longpress":
                    return OnMain(() => Finger.LongPress(FormsScreen.PageOnTop, rest));
                case "type":
                    // A field named by a text with spaces is given in quotes: type "MAPS Username" inspector1
                    string[] field = rest.StartsWith("\"") ? rest.Substring(1).Split(new[] { "\" ", "\"" }, 2, StringSplitOptions.None) : rest.Split(new[] { ' ' }, 2);
                    return OnMain(() => Finger.Type(FormsScreen.PageOnTop, field[0], field.Length > 1 ? field[1] : ""));
                case "answer":
                    return OnMain(() => Finger.Answer(rest));
                case "back":
                    return OnMain(() => Finger.Back() ? null : Home());
                case "sleep":
                    return OnMain(Home);
                case "resume":
                    return OnMain(() =>
                    {
                        if (!inBackground)
                            return "the app is already in the foreground";
                        inBackground = false;
                        instrumentation.CallActivityOnStart(activity);
                        instrumentation.CallActivityOnResume(activity);
                        return null;
                    });
                case "finger" when rest == "ok" || rest == "fail":
                    return OnMain(() => FingerprintSensor.Finger(rest == "ok") ? null : "no fingerprint reader is listening");
                case "hangup":
                    return OnMain(() => TelephonyManager.HangUp() ? null : "no call");
                case "quit":
                    Dispose();
                    return null;
                default:
                    return $"unknown command '{verb}' (tap, type, longpress, pull, back, answer, sleep, resume, finger ok|fail, hangup, screen, quit)";
            }
        }

        /// <summary>The screen as text: the page on top, its elements, the dialogs open.</summary>
        public string Screen() => OnMain(() => ScreenText.Of(FormsScreen.PageOnTop, OutsideThePage()));

        /// <summary>Waits until the screen, or what the stand-ins wrote since the last command, shows the text.</summary>
        public string WaitFor(string text, int timeoutSeconds = 15)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(timeoutSeconds);
            while (true)
            {
                string screen = Screen();
                if (screen.Contains(text) || Output.Contains(text))
                    return screen;
                if (DateTime.UtcNow > end)
                    throw new TimeoutException($"'{text}' did not appear; the screen shows:\n{screen}\nand was written:\n{Output}");
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            if (crash == null && mainThread.IsAlive)
            {
                OnMain(Home);
                OnMain(() =>
                {
                    instrumentation.CallActivityOnDestroy(activity);
                    return null;
                });
                main.Looper.Quit();
                mainThread.Join(TimeSpan.FromSeconds(10));
            }
            FormsScreen.Changed -= OnScreenChanged;
        }

        /// <summary>What the stand-ins show over the page: the loading dialog, the keyboard, the system biometric prompt, a call.</summary>
        private static IEnumerable<string> OutsideThePage()
        {
            if (UserDialogs.Open != null)
                yield return $"[loading] {UserDialogs.Open}";
            if (InputMethodManager.IsKeyboardShown)
                yield return "[keyboard] shown";
            if (FingerprintSensor.Prompt != null)
                yield return $"[biometric] {FingerprintSensor.Prompt} [Cancel]";
            if (TelephonyManager.Dialling != null)
                yield return $"[call] {TelephonyManager.Dialling}";
        }

        private string Home()
        {
            if (inBackground)
                return "the app is already in the background";
            inBackground = true;
            instrumentation.CallActivityOnPause(activity);
            instrumentation.CallActivityOnStop(activity);
            Console.WriteLine("[home] the app is in the background");
            return null;
        }

        private void OnScreenChanged() => screenChanged?.Invoke(ScreenText.Of(FormsScreen.PageOnTop, OutsideThePage()));

        /// <summary>Runs on the main thread, as a touch does, and waits for it.</summary>
        private string OnMain(Func<string> action)
        {
            if (crash != null)
                return $"the app has stopped: {crash.Message}";
            string result = null;
            Exception error = null;
            using var done = new ManualResetEventSlim();
            main.Post(() =>
            {
                try { result = action(); }
                catch (Exception ex) { error = ex; }
                finally { done.Set(); }
            });
            if (!done.Wait(TimeSpan.FromSeconds(30)))
                return crash != null ? $"the app has stopped: {crash.Message}" : "the app does not answer";
            if (error != null)
                throw new InvalidOperationException(error.Message, error);
            return result;
        }

        /// <summary>Writes through to the console and keeps what was written, so that WaitFor sees toasts and the like.</summary>
        private sealed class Tee : TextWriter
        {
            private readonly TextWriter console;

            public Tee(TextWriter console) => this.console = console;

            public override Encoding Encoding => console.Encoding;

            public override void Write(char value)
            {
                lock (outputLock)
                    output.Append(value);
                console.Write(value);
            }

            public override void Write(string value)
            {
                lock (outputLock)
                    output.Append(value);
                console.Write(value);
            }

            public override void Flush() => console.Flush();
        }
    }
}
