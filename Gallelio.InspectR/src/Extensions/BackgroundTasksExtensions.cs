/*
 * Registers a background task by type: Dependency.Inject builds a new T whose constructor
 * arguments are resolved from the container.
 */
using Gallelio.InspectR.IoC;
using Gallelio.InspectR.Services.BackgroundTasks;

namespace Gallelio.InspectR.Extensions {
    public static class BackgroundTasksExtensions {
        public static void RegisterTask<T>(this BackgroundTasksService backgroundTasks) where T : IBackgroundTask {
            backgroundTasks.RegisterTask(Dependency.Inject<T>());
        }
    }
}
