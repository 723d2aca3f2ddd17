/*
 * Disposable holder of a stream taken from a socket.
 */
using System;
using System.IO;

namespace Common.Connection.Connection.Sockets
{
	public interface INetworkStream : IDisposable
	{
		Stream GetStream();
	}
}
