/*
 * Starts a call to a phone number asynchronously, taking a cancellation token and yielding a
 * TimeSpan.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Gallelio.InspectR.Services.Abstract
{
    public interface IPhoneService
    {
        Task<TimeSpan> CallPhoneNumberAsync(string phoneNumber, CancellationToken cancellationToken);
    }
}
