/*
 * TLS stream that must authenticate as a client before any reads or writes. NetworkChannel blocks
 * on each write and handles each read in a continuation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Common.Connection.Connection.Sockets
{
	public interface ISslStream : IDisposable
	{
		void AuthenticateAsClient();

		Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken);

		Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken);
	}
}
