/*
 * Creates requests tracked by command id through the final inbound handler, plus a separate
 * request for the disconnected state.
 */
using Common.Connection.Handlers.Inbound;
using Common.Domain.Connection;

namespace Common.Connection.Connection.ServerRequests
{
    public interface IServerRequestFactory
    {
        IServerRequest CreateServerRequest(string cmdId, IFinalInboundHandler finalHandler);

        IServerRequest CreateDisconnectedServerRequest();
    }
}
