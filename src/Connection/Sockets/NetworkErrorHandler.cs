using System;
using System.Linq;
using System.Net.Sockets;
using System.Security.Authentication;
using Core.Framework.Extension.Application.Instrumentation.Log;
using Core.Framework.Extension.Extensions;

namespace Common.Connection.Connection.Sockets
{
	/// <summary>
	/// Decides how network exceptions are logged. Known, expected failures are dropped or logged as
	/// warnings, and only the rest reach Error.
	/// </summary>
	public static class NetworkErrorHandler
	{
		//non fatal socket error, FIX-1557, FIX-1768 
		public const SocketError NotFatalSocketError = SocketError.WouldBlock;

		/// <summary>
		/// A SocketException with one of these codes is treated as handled and not logged at all.
		/// </summary>
		public static readonly SocketError[] IgnoredSocketErrorCodes =
		{
			//An operation on a nonblocking socket cannot be completed immediately.
			SocketError.WouldBlock,
			//The connection attempt timed out, or the connected host has failed to respond.
			SocketError.TimedOut,
			//The network is not available.
			SocketError.NetworkDown,
			//The connection was reset by the remote peer.
			SocketError.ConnectionReset,
			//The address is not valid in its context. This can be returned for a Bind operation if the network interface for the given address is not installed.
			SocketError.AddressNotAvailable,
			//No route is available to the host.
			SocketError.HostUnreachable,
			//The requested name or IP address was not found on the name server.
			SocketError.HostNotFound,
			//The network cannot be reached from this host at this time. This can be returned for a Connect operation.
			SocketError.NetworkUnreachable,
			//An invalid argument was supplied to a Socket member.
			SocketError.InvalidArgument,
			//The remote host is actively refusing a connection. This can be returned for a Connect operation.
			SocketError.ConnectionRefused,
			//The protocol type is incorrect for this socket.
			SocketError.ProtocolType,
			//Overlapped operation is aborted because the socket is closed
			SocketError.OperationAborted
		};

		/// <summary>
		/// Also dropped without logging. These codes come from using a socket that is closed or not
		/// connected.
		/// </summary>
		public static readonly SocketError[] AfterBackgroundStateIgnoredSocketErrorCodes =
		{
			//A request to send or receive data was disallowed because the Socket has already been closed.
			SocketError.Shutdown,
			//The application tried to send or receive data, and the Socket is not connected.
			SocketError.NotConnected,
			//A Socket operation was attempted on a non-socket.
			SocketError.NotSocket
		};

		/// <summary>
		/// Compared as ordinal, case-sensitive substrings of the exception message, so they match
		/// only this exact wording.
		/// </summary>
		public static readonly string[] IgnoredIOExceptionMessages =
		{
			"Authentication failed because the remote party has closed the transport stream",
			"Remote prematurely closed connection",
			"The requested address is not valid in this context",
		};
		
		public static readonly string[] IgnoredInvalidOperationExceptionMessages =
		{
			"This operation is only allowed using a successfully authenticated context",
		};

		const string MonoSecurityInterfaceTlsException = "Mono.Security.Interface.TlsException";
		const string MonoBtlsMonoBtlsException = "Mono.Btls.MonoBtlsException";

		/// <summary>
		/// True only when an ObjectDisposedException inside the chain names
		/// MobileAuthenticatedStream. That case is logged at info level.
		/// </summary>
		public static bool TryHandleObjectDisposedException(Exception exception, string errorMessage, ILogger externalLogger)
		{
			var ex = exception.GetRealException().FindInnerException<ObjectDisposedException>();

			// When no such exception is found, ex is null and the comparison fails, so false is
			// returned.
			if (ex?.ObjectName != "MobileAuthenticatedStream")
			{
				return false;
			}
			externalLogger.InfoException(ex, errorMessage);
			return true;
		}

		public static void Handle(Exception exception, string errorMessage, ILogger externalLogger)
		{
			// The order matters. A SocketException nested anywhere in the chain takes precedence
			// over the outer exception type.
			var resultException = exception.GetRealException();

			if (TryHandleAsSocketException(resultException, errorMessage, externalLogger))
			{
				return;
			}

			if (TryHandleAsIOException(resultException, errorMessage, externalLogger))
			{
				return;
			}

			if (TryHandleAsAuthenticationException(resultException, errorMessage, externalLogger))
			{
				return;
			}

			if (TryHandleInvalidOperationException(resultException, errorMessage, externalLogger))
			{
				return;
			}

			// Only exceptions that no handler above accepted are logged as errors.
			externalLogger.Error(resultException, errorMessage);
		}

		private static bool TryHandleAsSocketException(Exception exception, string errorMessage, ILogger logger)
		{
			// Any inner SocketException counts as handled, whether its code is ignored or gets
			// logged.
			var socketException = exception.FindInnerException<SocketException>();
			if (socketException != null)
				HandleSocketException(socketException, errorMessage, logger);
			return socketException != null;
		}

		private static void HandleSocketException(SocketException socketException, string errorMessage, ILogger externalLogger)
		{
			if (IgnoredSocketErrorCodes.Contains(socketException.SocketErrorCode)) return;
			if (AfterBackgroundStateIgnoredSocketErrorCodes.Contains(socketException.SocketErrorCode)) return;
			externalLogger.Warn(socketException, errorMessage);
			externalLogger.Error($"SocketErrorCode: [{socketException.SocketErrorCode}] {socketException.Message}");
		}

		private static bool TryHandleAsAuthenticationException(Exception exception, string errorMessage, ILogger externalLogger)
		{
			// CTXM-49082: InnerException is provided by the protected CLR library, not by user code
			if (exception is AuthenticationException authenticationException)
			{
				// Compared by full type name, so no reference to those TLS assemblies is needed.
				// Other inner types fall through.
				string authenticationExceptionName = authenticationException.InnerException?.GetType().FullName;
				if (authenticationExceptionName == MonoSecurityInterfaceTlsException || authenticationExceptionName == MonoBtlsMonoBtlsException)
				{
					externalLogger.Warn(exception, errorMessage);
					return true;
				}
			}

			return false;
		}

		private static bool TryHandleAsIOException(Exception exception, string errorMessage, ILogger externalLogger)
		{
			var isHandled = exception is System.IO.IOException && IgnoredIOExceptionMessages.Any(exception.Message.Contains);
			if (isHandled)
				externalLogger.Warn("Specific IOException has been handled. Report will not be sent to cBraltar. Error message: " + errorMessage);
			return isHandled;
		}

		private static bool TryHandleInvalidOperationException(Exception exception, string errorMessage, ILogger logger)
		{
			var isHandled = exception is InvalidOperationException && IgnoredInvalidOperationExceptionMessages.Any(exception.Message.Contains);
			if (isHandled)
				logger.Warn("Specific InvalidOperationException has been handled. Report will not be sent to cBraltar. Error message: " + errorMessage);
			return isHandled;
		}
	}
}
