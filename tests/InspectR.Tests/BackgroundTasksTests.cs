using System;
using System.Threading;
using System.Threading.Tasks;
using Gallelio.InspectR.Services.BackgroundTasks;
using Xunit;

namespace InspectR.Tests
{
    public class BackgroundTasksTests
    {
        private sealed class CountingTask : IBackgroundTask
        {
            private int runs;

            public CountingTask(bool isEnabled) => IsEnabled = isEnabled;

            public int Runs => Volatile.Read(ref runs);
            public TimeSpan Interval => TimeSpan.FromMilliseconds(100);
            public bool IsEnabled { get; }

            public Task ExecuteAsync()
            {
                Interlocked.Increment(ref runs);
                throw new InvalidOperationException("every run fails");
            }
        }

        [Fact]
        public async Task EnabledTasksRunEveryIntervalFromStartUntilStop()
        {
            var service = new BackgroundTasksService();
            var enabled = new CountingTask(true);
            var disabled = new CountingTask(false);
            service.RegisterTask(enabled);
            service.RegisterTask(disabled);

            // OnStart and then OnResume both start the tasks; the second start must not run them twice over.
            service.StartTasks();
            service.StartTasks();
            await Task.Delay(1000);
            service.StopTasks();
            int runsUntilStop = enabled.Runs;
            await Task.Delay(300);

            // One run at the start, then one every 100 ms: at most 11 in one second, though every run fails.
            Assert.InRange(runsUntilStop, 3, 11);
            Assert.Equal(runsUntilStop, enabled.Runs);
            Assert.Equal(0, disabled.Runs);
        }
    }
}
