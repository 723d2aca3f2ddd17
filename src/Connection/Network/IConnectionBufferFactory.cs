/*
 * Creates a connection buffer for the new frame protocol.
 */
namespace Common.Connection.Connection.Network
{
    public interface IConnectionBufferFactory
    {
        IConnectionBuffer CreateConnectionBufferForNewFrameProtocol();
    }
}
