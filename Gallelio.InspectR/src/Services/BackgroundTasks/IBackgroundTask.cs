/*
 * Describes repeatable work as a run interval, an enabled flag and an async execute step.
 */
using System;
using System.Threading.Tasks;

namespace Gallelio.InspectR.Services.BackgroundTasks
{
    public interface IBackgroundTask
    {
        TimeSpan Interval { get; }
        bool IsEnabled { get; }
        Task ExecuteAsync();
    }
}
