/*
 * HttpClientHandler that adds the stored session token to each outgoing request as a Bearer
 * Authorization header whenever a token is present.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Gallelio.InspectR.Services.Network
{
    public class AuthorizedHttpClientHandler : HttpClientHandler
    {
        public AuthorizedHttpClientHandler(AuthStorage authStorage)
        {
            this.AuthStorage = authStorage;
        }

        protected AuthStorage AuthStorage { get; }

        /// <summary>
        /// Read on every send, so a token stored or cleared after the handler is created takes
        /// effect on the next request.
        /// </summary>
        protected bool HasCredentials => !string.IsNullOrEmpty(this.AuthStorage.SessionToken);

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (this.HasCredentials)
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", this.AuthStorage.SessionToken);

            return await base.SendAsync(request, cancellationToken);
        }
    }
}
