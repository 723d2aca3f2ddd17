/*
 * Wraps a Socket to offer a blocking connect with a time limit, built on the Begin/End async
 * pattern, and then exposes the socket as a network stream with timeouts. Connect starts the async
 * connect and waits up to the configured number of seconds. It judges success only by
 * Socket.Connected; otherwise it closes the socket and throws a TimedOut SocketException. A lock
 * and the _socketClosed flag stop a late EndConnect callback from touching a socket that is being
 * closed, and they make closing happen once.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using Core.Framework.Extension.Extensions;

namespace Common.Connection.Connection.Sockets
{
	public class MobileSocketWrapper : ISocket
	{
		private readonly int _connectTimeoutInSeconds;
		private readonly Socket _socket;
		private readonly object _lockObject = new object();
		private bool _socketClosed;

		public MobileSocketWrapper(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType, int connectTimeoutInSeconds)
		{
			_connectTimeoutInSeconds = connectTimeoutInSeconds;
			_socket = new Socket(addressFamily, socketType, protocolType);
		}

		public INetworkStream ToNetworkStream(int readTimeout, int writeTimeout)
		{
			var networkStream = new NetworkStream(_socket, FileAccess.ReadWrite) { ReadTimeout = readTimeout, WriteTimeout = writeTimeout };
			return new NetworkStreamWrapper(networkStream);
		}

		public void Connect(string hostNameOrIpAddress, int port)
		{
			var logger = new SocketLogger(hostNameOrIpAddress, port);

			logger.BeginConnect();
#pragma warning disable CXWB0002
			var connectTask = ConnectAsync(_socket, hostNameOrIpAddress, port);
#pragma warning restore CXWB0002
			HandleConnectWithTimeoutResult(connectTask, logger);
		}

		public void DisableIpv6Only()
		{
			// Setting IPv6Only to 0 puts an IPv6 socket in dual mode, so it can also reach IPv4
			// addresses; call it before Connect.
			_socket.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, 0);
		}

		private void HandleConnectWithTimeoutResult(Task connectTask, SocketLogger logger)
		{
			// checked makes an oversized seconds value throw OverflowException instead of
			// wrapping; for example, 30 s becomes 30000 ms.
			var timeout = checked(_connectTimeoutInSeconds * 1000);
			// The bool result of Wait is not used; success is decided only by _socket.Connected
			// below.
			connectTask.Wait(timeout);
			// Faults are logged in a continuation, so a connect that fails after the wait has
			// given up is still reported.
			connectTask.HandleException().ContinueWith(result =>
			{
				logger.Error(result.Exception);
			}, TaskContinuationOptions.OnlyOnFaulted);
			if (_socket.Connected)
			{
				logger.ConnectionEstablished();
				return;
			}

			// The socket is closed before throwing, so a pending EndConnect finds _socketClosed
			// set and skips.
			CloseSocket();
			logger.Timeout(_connectTimeoutInSeconds);
			throw new SocketException((int)SocketError.TimedOut);
		}

		private Task ConnectAsync(Socket socket, string host, int port)
		{
			return Task.Factory.FromAsync(
				(targetHost, targetPort, callback, state) => ((Socket)state).BeginConnect(targetHost, targetPort, callback, state),
				asyncResult =>
				{
					// This shares the lock with CloseSocket, so EndConnect never runs once
					// CloseSocket has set the flag.
					lock (_lockObject)
					{
						if (_socketClosed) return;
						((Socket)asyncResult.AsyncState).EndConnect(asyncResult);
					}
				}, host, port, socket);
		}

		private void CloseSocket()
		{
			lock (_lockObject)
			{
				// Only the first caller disposes the socket; later calls from Dispose or the
				// timeout path return here.
				if (_socketClosed) return;
				_socketClosed = true;
			}

			_socket.Dispose();
		}

		public void Dispose()
		{
			CloseSocket();
		}
	}
}
