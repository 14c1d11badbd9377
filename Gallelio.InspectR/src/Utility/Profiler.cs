/*
 * Times named sections of code and totals the time for each name. Measure(sectionName) returns a
 * token that starts a Stopwatch; disposing the token calls EndMeasure, which stops the watch and
 * adds the elapsed time to that section's Measurement. The update happens under a lock on the
 * measurements dictionary, so sections may end on different threads. The Action and Func overloads
 * wrap a call in such a token. The static Measure and MeasureAsync helpers create a fresh Profiler
 * for each call and hand it to the block.
 */
using Gallelio.InspectR.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Gallelio.InspectR.Utility
{
    public class Profiler
    {
        /// <summary>
        /// Each call starts from an empty Profiler, so totals never carry over between calls; the
        /// block's result or task is passed straight through.
        /// </summary>
        public static void Measure(Action<Profiler> block, SortMode sortMode = SortMode.StartTime, [CallerMemberName] string caller = null) => block(new Profiler());

        public static TResult Measure<TResult>(Func<Profiler, TResult> block, SortMode sortMode = SortMode.StartTime, [CallerMemberName] string caller = null) => block(new Profiler());

        public static async Task MeasureAsync(Func<Profiler, Task> block, SortMode sortMode = SortMode.StartTime, [CallerMemberName] string caller = null) => await block(new Profiler());

        public static async Task<TResult> MeasureAsync<TResult>(Func<Profiler, Task<TResult>> block, SortMode sortMode = SortMode.StartTime, [CallerMemberName] string caller = null) => await block(new Profiler());

        public Profiler()
        {
            timers = new Dictionary<string, Stopwatch>();
            measurements = new Dictionary<string, Measurement>();
        }

        public List<Measurement> Measurements
        {
            get
            {
                // Returns a copy taken under the same lock EndMeasure uses, so callers can
                // enumerate it while other sections are still finishing.
                lock (measurements)
                {
                    return measurements.Values.ToList();
                }
            }
        }

        public void MeasureNew(string sectionName)
        {
            // Currently a noop
        }

        public void BeginMeasure(string sectionName)
        {
            // Currently a noop
        }

        public void EndMeasure(string sectionName)
        {
            // Currently a noop
        }

        /// <summary>
        /// Measurement is a struct, so TryGetValue yields a copy, zeroed on a miss. The copy is
        /// filled in on first use, extended and written back, because changing the copy alone would
        /// not update the dictionary. Example: two 30 ms runs of "load" leave one 60 ms entry whose
        /// Started and MemoryUsage come from the moment the first run ended.
        /// </summary>
        protected void EndMeasure(string sectionName, Stopwatch stopwatch)
        {
            stopwatch.Stop();

            lock (measurements)
            {
                if (!measurements.TryGetValue(sectionName, out var measurement))
                {
                    measurement.Name = sectionName;
                    measurement.Started = DateTime.Now;
                    measurement.TimeSpan = TimeSpan.Zero;
                    measurement.MemoryUsage = GC.GetTotalMemory(false);
                }

                measurement.TimeSpan += stopwatch.Elapsed;
                measurements[sectionName] = measurement;
            }

            if (lastStartedSection == sectionName)
                lastStartedSection = null;
        }

        public void EndAll()
        {
            // Currently a noop
        }

        public IDisposable Measure(string sectionName) => new ProfilerToken(this, sectionName);


        public void Measure(string sectionName, Action action)
        {
            using (this.Measure(sectionName))
            {
                action();
            }
        }

        public T Measure<T>(string sectionName, Func<T> action)
        {
            T val;
            using (this.Measure(sectionName))
            {
                val = action();
            }
            return val;
        }

        /// <summary>
        /// The using block spans the await, so the recorded time covers the whole asynchronous
        /// operation, and Dispose still records it if the task faults.
        /// </summary>
        public async Task<T> MeasureAsync<T>(string sectionName, Func<Task<T>> action)
        {
            using (this.Measure(sectionName))
            {
                return await action();
            }
        }

        public void ResetMeasurement(string sectionName)
        {
            // Currently a noop
        }

        public void Log(SortMode sortMode = SortMode.StartTime, [CallerMemberName] string caller = null)
        {
            // Currently a noop
        }

        public override string ToString() => ToString(SortMode.StartTime);

        public string ToString(SortMode sortMode)
        {
            return string.Empty;
        }

        private static readonly object LogLock = new object();

        public enum SortMode
        {
            Duration,
            StartTime
        }

        public struct Measurement
        {
            public Measurement(string name, DateTime started, TimeSpan timeSpan, long memoryUsage)
            {
                Name = name;
                Started = started;
                TimeSpan = timeSpan;
                MemoryUsage = memoryUsage;
            }

            public string Name { get; set; }
            public DateTime Started { get; set; }
            public TimeSpan TimeSpan { get; set; }
            public long MemoryUsage { get; set; }
        }

        /// <summary>
        /// Returned boxed as IDisposable; the stopwatch starts in the constructor, so timing begins
        /// when Measure(sectionName) is called and ends when the token is disposed.
        /// </summary>
        private readonly struct ProfilerToken : IDisposable
        {
            private readonly Profiler profiler;
            private readonly string sectionName;
            private readonly Stopwatch stopwatch;

            public ProfilerToken(Profiler profiler, string sectionName)
            {
                this.profiler = profiler;
                this.sectionName = sectionName;

                stopwatch = new Stopwatch();
                stopwatch.Start();
            }

            public void Dispose()
            {
                profiler.EndMeasure(sectionName, stopwatch);
            }
        }

        private readonly Dictionary<string, Stopwatch> timers;
        private readonly Dictionary<string, Measurement> measurements;
        private string lastStartedSection;
    }
}
