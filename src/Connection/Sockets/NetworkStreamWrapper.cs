/*
 * Lets callers hold a NetworkStream through INetworkStream; it hands out the same instance as a
 * Stream and disposes it in Dispose.
 */
using System.IO;
using System.Net.Sockets;

namespace Common.Connection.Connection.Sockets
{
	public sealed class NetworkStreamWrapper : INetworkStream
	{
		private readonly NetworkStream _networkStream;
		public NetworkStreamWrapper(NetworkStream networkStream)
		{
			_networkStream = networkStream;
		}

		public Stream GetStream()
		{
			return _networkStream;
		}

		public void Dispose()
		{
			_networkStream.Dispose();
		}
	}
}
