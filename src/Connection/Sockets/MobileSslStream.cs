/*
 * A TLS client stream over a socket made by the factory for one endpoint. The constructor builds
 * the socket, its network stream with timeouts, and an SslStream on top. AuthenticateAsClient must
 * finish before ReadAsync or WriteAsync are used. It runs the handshake with a time limit, cancels
 * it and throws TimeoutException if the limit passes, and sends faults through
 * NetworkErrorHandler. The certificate callback accepts only certificates with no policy errors.
 */
using System;
using System.Diagnostics;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Common.Connection.Connection.Factories;
using Common.Connection.Extensions;
using Core.Framework.Extension.Application.Instrumentation.Log;
using Core.Framework.Extension.Exceptions;
using Core.Framework.Extension.Extensions;

namespace Common.Connection.Connection.Sockets
{
	public sealed class MobileSslStream : ISslStream
	{
		private static readonly ILogger _logger = LoggerFactory.GetClassLogger(nameof(MobileSslStream));
		private readonly int _authenticateTimeoutInMilliSeconds;
		private readonly CancellationToken _cancellationToken;
		private readonly CancellationTokenSource _cancellationTokenSource;
		private readonly INetworkStream _networkStream;
		private readonly SslStream _sslStream;
		private readonly ISocket _socket;
		private readonly ConnectionEndPoint _connectionEndPoint;
		private readonly Stopwatch _stopwatch = new Stopwatch();
		public MobileSslStream(ConnectionEndPoint connectionEndPoint, ISocketFactory socketFactory, int authenticateTimeoutInSeconds, int readTimeout, int writeTimeout)
		{
			_connectionEndPoint = connectionEndPoint;
			_socket = socketFactory.CreateSocket(connectionEndPoint);
			_networkStream = _socket.ToNetworkStream(readTimeout, writeTimeout);
			// leaveInnerStreamOpen is true, so disposing the SslStream does not close the network
			// stream; Dispose closes each one itself.
			_sslStream = new SslStream(_networkStream.GetStream(), true, ValidateServerCertificate, null)
			{
				ReadTimeout = readTimeout,
				WriteTimeout = writeTimeout
			};
			// checked turns an overflowing seconds value into OverflowException; for example, 15 s
			// gives 15000 ms for the Wait below.
			_authenticateTimeoutInMilliSeconds = checked(authenticateTimeoutInSeconds * 1000);
			_cancellationTokenSource = new CancellationTokenSource();
			_cancellationToken = _cancellationTokenSource.Token;
		}

		public void AuthenticateAsClient()
		{
			_stopwatch.Restart();
			// TargetHost is the host name when one is set, else the IP address, and the server
			// certificate name is checked against it. Only TLS 1.0, 1.1 and 1.2 are enabled.
			var sslClientAuthenticationOptions = new SslClientAuthenticationOptions()
			{
				TargetHost = _connectionEndPoint.GetHostOrIp(),
				EnabledSslProtocols = SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12
			};
#pragma warning disable CXWB0002
			var authenticationAsTask = _sslStream.AuthenticateAsClientAsync(sslClientAuthenticationOptions, _cancellationToken);
#pragma warning restore CXWB0002
			// Wait returns false on timeout, but it throws AggregateException if the handshake has
			// already faulted.
			var isAuthenticated = authenticationAsTask.Wait(_authenticateTimeoutInMilliSeconds);
			// This runs only on fault, including a fault that arrives after the timeout exception
			// below has been thrown. Errors from a disposed stream are logged at info level; other
			// faults are logged with timing and passed to NetworkErrorHandler.
			authenticationAsTask.HandleException().ContinueWith(result =>
			{
				var exception = result.Exception;
				_stopwatch.Stop();
				if (!NetworkErrorHandler.TryHandleObjectDisposedException(exception, "AuthenticateAsClient error occurred", _logger))
				{
					// isAuthenticated really means the wait finished in time, so the text shows
					// the timeout in ms only when the wait ran out.
					_logger.Warn(exception, "AuthenticateAsClient error occured. "
					                        + $"Timeout elapsed: " + (isAuthenticated ? "false" : $"{_authenticateTimeoutInMilliSeconds} ms elapsed") + ". "
					                        + $"Total elapsed milliseconds until error: {_stopwatch.ElapsedMilliseconds} ms.");
					NetworkErrorHandler.Handle(exception, "AuthenticateAsClient error occurred", _logger);
				}
			}, TaskContinuationOptions.OnlyOnFaulted);
			if (!isAuthenticated)
			{
				// Cancelling stops the handshake that is still running, so it does not continue
				// after the caller has been told it timed out.
				_cancellationTokenSource.Cancel();
				throw new TimeoutException($"AuthenticateAsClient failed. Timeout {_authenticateTimeoutInMilliSeconds} ms has expired");
			}
			_stopwatch.Stop();
		}

		public Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
		{
			return _sslStream.ReadAsync(buffer, offset, count, cancellationToken);
		}

		public Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
		{
#pragma warning disable CXWA0002
			return _sslStream.WriteAsync(buffer, offset, count, cancellationToken);
#pragma warning restore CXWA0002
		}

		private bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			if (sslPolicyErrors == SslPolicyErrors.None)
			{
				return true;
			}
			// With no Host the connection targets a bare IP address, so a name mismatch gets its
			// own log line; the certificate is still rejected.
			if (_connectionEndPoint.Host.HasChars() == false && sslPolicyErrors == SslPolicyErrors.RemoteCertificateNameMismatch)
			{
				_logger.Info($"CTXM-11767 SSL certificate {certificate.GetCertHashString()} is not issued for the IP address of this connection.");
				return false;
			}
			//check https://msdn.microsoft.com/en-us/library/ms145055(v=vs.110).aspx about SslPolicyErrors
			_logger.Info($"SSL errors: {sslPolicyErrors}. See https://msdn.microsoft.com/en-us/library/ms145055(v=vs.110).aspx for details");
			// Any other set of policy errors, such as chain errors, also rejects the certificate.
			return false;
		}

		public void Dispose()
		{
			_cancellationTokenSource.CancelAndDispose();
			_socket.Dispose();
			_networkStream.Dispose();
			_sslStream.Dispose();
		}
	}
}
