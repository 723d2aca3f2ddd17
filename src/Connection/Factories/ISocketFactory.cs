/*
 * Opens a connected socket to an end point; SocketFactory implements it.
 */
using Common.Connection.Connection.Sockets;

namespace Common.Connection.Connection.Factories
{
    public interface ISocketFactory
    {
        ISocket CreateSocket(ConnectionEndPoint endPoint);
    }
}
