/*
 * Disposable socket that connects by host name or address and port, then yields a network stream
 * with timeouts.
 */
using System;

namespace Common.Connection.Connection.Sockets
{
	public interface ISocket : IDisposable
	{
		INetworkStream ToNetworkStream(int readTimeout, int writeTimeout);

		void Connect(string hostNameOrIpAddress, int port);

		void DisableIpv6Only();
	}
}
