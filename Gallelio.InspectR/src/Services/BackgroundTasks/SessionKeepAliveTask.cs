using System;
using System.Threading.Tasks;
using Gallelio.InspectR.Options;
using Gallelio.InspectR.Services.Api;
using Microsoft.Extensions.Options;

namespace Gallelio.InspectR.Services.BackgroundTasks
{
    /// <summary>
    /// Keeps the server session alive while the user is signed in. A lapsed session answers 401,
    /// which starts the session check in ApiConsumer.
    /// </summary>
    public class SessionKeepAliveTask : IBackgroundTask
    {
        private readonly AuthApi authApi;
        private readonly AuthStorage authStorage;
        private readonly ApiOptions apiOptions;

        public SessionKeepAliveTask(AuthApi authApi, AuthStorage authStorage, IOptions<ApiOptions> apiOptions)
        {
            this.authApi = authApi;
            this.authStorage = authStorage;
            this.apiOptions = apiOptions.Value;
        }

        public TimeSpan Interval => TimeSpan.FromMilliseconds(apiOptions.KeepAliveIntervalMs);

        public bool IsEnabled => authStorage.IsSignedIn;

        public Task ExecuteAsync() => authApi.SessionKeepAliveAsync();
    }
}
