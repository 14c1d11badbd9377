using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Gallelio.InspectR.Utility;

namespace Gallelio.InspectR.Services.BackgroundTasks
{
    /// <summary>
    /// Runs each registered task every Interval while it is enabled, from StartTasks until
    /// StopTasks. A failed run is logged and the task runs again at its next interval.
    /// </summary>
    public class BackgroundTasksService
    {
        private readonly List<IBackgroundTask> tasks = new List<IBackgroundTask>();

        private CancellationTokenSource running;

        public void RegisterTask(IBackgroundTask task)
        {
            lock (tasks)
            {
                tasks.Add(task);
            }
        }

        /// <summary>
        /// Does nothing while the tasks are already running, so OnStart and OnResume may both call
        /// it.
        /// </summary>
        public void StartTasks()
        {
            lock (tasks)
            {
                if (running != null)
                    return;

                running = new CancellationTokenSource();

                foreach (var task in tasks)
                {
                    var cancellationToken = running.Token;
                    Task.Run(() => RunTaskAsync(task, cancellationToken));
                }
            }
        }

        public void StopTasks()
        {
            lock (tasks)
            {
                running?.Cancel();
                running = null;
            }
        }

        private static async Task RunTaskAsync(IBackgroundTask task, CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                if (task.IsEnabled)
                {
                    try
                    {
                        await task.ExecuteAsync();
                    }
                    catch (Exception ex)
                    {
                        Log.Error(task.GetType().Name, "Background task failed:");
                        Log.Error(task.GetType().Name, ex.ToString());
                    }
                }

                try
                {
                    await Task.Delay(task.Interval, cancellationToken);
                }
                catch (TaskCanceledException)
                {
                    return;
                }
            }
        }
    }
}
