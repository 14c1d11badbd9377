/*
 * Runs Task-returning delegates fire-and-forget, sending any fault to the app's error handler, and
 * provides an awaitable that resumes on the UI thread. SafeAsyncVoid captures the caller's stack
 * trace before starting the task and attaches a continuation that runs only when the task faults.
 * That continuation resolves AppErrorHandler through Dependency and reports the exception with the
 * caller's name. ToAsyncVoid packs the same call into an Action usable once. Awaiting
 * SwitchToUIThreadAsync continues inline when already on the main thread, otherwise it posts the
 * rest of the method through Device.BeginInvokeOnMainThread.
 */
using Gallelio.InspectR.IoC;
using Gallelio.InspectR.Services;
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Gallelio.InspectR.Utility
{
    static class AsyncHelper
    {
        public static MainThreadAwaitable SwitchToUIThreadAsync() =>
            MainThreadAwaitable.Instance;

        public static Action ToAsyncVoid(Func<Task> asyncMethod, bool quiet = false)
        {
            // The flag lives in the closure, so each returned Action has its own single-use state.
            bool invoked = false;
            return () =>
            {
                if (invoked)
                    throw new InvalidOperationException("Async void wrapper may only be invoked once.");
                invoked = true;

                SafeAsyncVoid(asyncMethod, quiet);
            };
        }

        public static void SafeAsyncVoid(Func<Task> asyncMethod, bool quiet = false)
        {
            // Skipping one frame drops SafeAsyncVoid itself, so frame 0 is its caller; the trace
            // is taken now because the continuation later runs on an unrelated stack.
            AsyncVoidState state = new AsyncVoidState(new StackTrace(skipFrames: 1, fNeedFileInfo: false), quiet);
            asyncMethod().ContinueWith(HandleAsyncVoidException, state, TaskContinuationOptions.OnlyOnFaulted);
        }

        static void HandleAsyncVoidException(Task task, object stateObj)
        {
            AggregateException ex = task.Exception.Flatten();
            // A lone inner exception is reported unwrapped; two or more stay together in the
            // flattened aggregate.
            Exception debugException = ex.InnerExceptions.Count == 1 ? ex.InnerExceptions.Single() : ex;
            AppErrorHandler errorHandler = Dependency.For<AppErrorHandler>();

            string originatingMethod = "Unknown async void method";

            // Any state that is not an AsyncVoidState ends the handler without reporting anything.
            if (stateObj is not AsyncVoidState (StackTrace stackTrace, bool quiet))
                return;

            debugException.Data.Add("OriginatingStackTrace", stackTrace);

            if (stackTrace.FrameCount > 0)
            {
                StackFrame possibleCaller = stackTrace.GetFrame(0);
                if (possibleCaller.HasMethod())
                {
                    MethodBase methodInfo = possibleCaller.GetMethod();
                    originatingMethod = methodInfo.Name;

                    // For example, method Load on type MainPage is reported as "MainPage.Load".
                    if (methodInfo.DeclaringType is Type type)
                        originatingMethod = type.Name + "." + originatingMethod;
                }
            }


            errorHandler.RaiseError(originatingMethod, debugException, quiet);
        }

        public sealed class MainThreadAwaitable
        {
            MainThreadAwaitable() { }
            public readonly static MainThreadAwaitable Instance = new MainThreadAwaitable();
            public MainThreadAwaiter GetAwaiter() { return new MainThreadAwaiter(); }
        }

        public sealed class MainThreadAwaiter : INotifyCompletion
        {
            /// <summary>
            /// Returning true on the main thread makes the awaiting code continue synchronously
            /// without a posted callback.
            /// </summary>
            public bool IsCompleted => MainThread.IsMainThread;
            public void OnCompleted(Action continuation) { Device.BeginInvokeOnMainThread(continuation); }

            public void GetResult() { }
        }
        private sealed record AsyncVoidState(StackTrace StackTrace, bool Quiet);
    }
}
