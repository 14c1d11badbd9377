// Stands in for android.os.Looper and android.os.Handler: the message loop of a thread (the app's main thread), which
// runs posted actions in order, delayed ones when due, and its idle handlers whenever the queue has run empty.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Android.OS
{
    public sealed partial class Looper
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        [ThreadStatic] private static Looper myLooper;

        private readonly List<(long When, Action Action)> queue = new List<(long, Action)>();
        private readonly List<Func<bool>> idleHandlers = new List<Func<bool>>();
        private bool quitting;

        private Looper() => Thread = Thread.CurrentThread;

        public static Looper MainLooper { get; private set; }

        public Thread Thread { get; }

        public bool IsCurrentThread => Thread == Thread.CurrentThread;

        public static Looper MyLooper() => myLooper;

        public static void Prepare()
        {
            if (myLooper != null)
                throw new InvalidOperationException("Only one Looper may be created per thread");
            myLooper = new Looper();
        }

        /// <summary>Makes the calling thread the app's main thread; awaits there come back to its loop.</summary>
        public static void PrepareMainLooper()
        {
            Prepare();
            MainLooper = myLooper;
            SynchronizationContext.SetSynchronizationContext(Android.App.Application.SynchronizationContext);
        }

        /// <summary>Runs the calling thread's queue until <see cref="Quit"/>; an exception thrown by a message ends it, as
        /// it ends an app on a device.</summary>
        public static void Loop()
        {
            Looper me = myLooper ?? throw new InvalidOperationException("No Looper; Looper.prepare() wasn't called on this thread.");
            bool idled = false;
            while (true)
            {
                Action next = null;
                lock (me.queue)
                {
                    if (me.quitting)
                        return;
                    long now = clock.ElapsedMilliseconds;
                    if (me.queue.Count > 0 && me.queue[0].When <= now)
                    {
                        next = me.queue[0].Action;
                        me.queue.RemoveAt(0);
                    }
                    else if (idled)
                        Monitor.Wait(me.queue, me.queue.Count == 0 ? Timeout.Infinite : (int)Math.Min(int.MaxValue, me.queue[0].When - now));
                }
                if (next != null)
                {
                    next();
                    idled = false;
                }
                else if (!idled)
                {
                    idled = true;
                    foreach (Func<bool> handler in me.idleHandlers.ToArray())
                        if (!handler())
                            me.idleHandlers.Remove(handler);
                }
            }
        }

        public void Quit()
        {
            lock (queue)
            {
                quitting = true;
                Monitor.PulseAll(queue);
            }
        }

        /// <summary>Like MessageQueue.addIdleHandler: runs on this thread each time the queue has run empty, until it returns false.</summary>
        internal void AddIdleHandler(Func<bool> handler) => Post(() => idleHandlers.Add(handler), 0);

        internal bool Post(Action action, long delayMillis)
        {
            lock (queue)
            {
                if (quitting)
                    return false;
                long when = clock.ElapsedMilliseconds + Math.Max(0, delayMillis);
                int index = queue.FindIndex(m => m.When > when);
                queue.Insert(index < 0 ? queue.Count : index, (when, action));
                Monitor.PulseAll(queue);
                return true;
            }
        }
    }

    public partial class Handler
    {
        public Handler() : this(Looper.MyLooper() ?? throw new InvalidOperationException("Can't create handler inside thread that has not called Looper.prepare()")) { }

        public Handler(Looper looper) => Looper = looper ?? throw new ArgumentNullException(nameof(looper));

        public Looper Looper { get; }

        public bool Post(Action action) => Looper.Post(action, 0);

        public bool PostDelayed(Action action, long delayMillis) => Looper.Post(action, delayMillis);
    }
}
