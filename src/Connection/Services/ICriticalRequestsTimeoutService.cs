/*
 * Watches sent requests; the example hands it only critical ones.
 */
using Common.Domain.Connection;

namespace Common.Connection.Connection.Services
{
    public interface ICriticalRequestsTimeoutService
    {
        void OnRequestSent(IServerRequest request);
    }
}
