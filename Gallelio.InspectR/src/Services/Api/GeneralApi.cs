using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Gallelio.InspectR.Exceptions;
using Gallelio.InspectR.Utility;

namespace Gallelio.InspectR.Services.Api
{
    /// <summary>
    /// Server reachability checks.
    /// </summary>
    public class GeneralApi
    {
        private readonly ApiConsumer api;

        public GeneralApi(ApiConsumer api)
        {
            this.api = api;
        }

        /// <summary>
        /// A default timeout of zero becomes a non-null TimeSpan.Zero, which does not fall back to
        /// the configured timeout.
        /// </summary>
        public async Task<bool> HealthCheckAsync(TimeSpan timeout = default)
        {
            var response = await api.GetAsync<object>("alive",
                    authorization: false,
                    timeout: timeout,
                    preSendAction: request => request.Headers.CacheControl = new CacheControlHeaderValue { NoCache = true });

            return response.CallSuccessful;
        }
    }
}
