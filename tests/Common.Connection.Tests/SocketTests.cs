/*
 * Checks the socket and TLS layer against real loopback connections, and the way
 * NetworkErrorHandler sorts errors. The connect test fills a listener's backlog so that
 * MobileSocketWrapper's next connect cannot finish in time. The TLS tests start a StandInServer
 * with a certificate the client should refuse and look for an AuthenticationException anywhere in
 * the inner exception chain. RecordingLogger turns each log call into a level-prefixed line so the
 * error tests can compare the exact sequence of levels and messages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Common.Connection.Connection;
using Common.Connection.Connection.Factories;
using Common.Connection.Connection.Sockets;
using Core.Framework.Extension.Application.Instrumentation.Log;
using Core.Framework.Extension.Extensions;
using ProxyServer;
using Xunit;

namespace Common.Connection.Tests
{
    public class SocketTests
    {
        [Fact]
        public void AConnectThatCannotCompleteInTimeFailsWithTimedOut()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start(0);
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // The backlog holds one connection that is never accepted; later connects wait.
            using var waiting = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            waiting.Connect(IPAddress.Loopback, port);
            using var socket = new MobileSocketWrapper(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp, 1);

            // The wrapper reports the connect that cannot finish as a SocketException with
            // TimedOut, rather than blocking until the listener accepts.
            var exception = Assert.Throws<SocketException>(() => socket.Connect("127.0.0.1", port));

            Assert.Equal(SocketError.TimedOut, exception.SocketErrorCode);
            // Stop is reached only when the assertions pass, while the using declarations dispose
            // both sockets either way.
            listener.Stop();
        }

        [Fact]
        public void AServerCertificateTheClientDoesNotTrustIsRefused()
        {
            using var key = ECDsa.Create();
            var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256);
            // The fresh self-signed certificate is valid from yesterday to tomorrow, so the
            // refusal comes from trust and not from expiry.
            using var untrusted = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
            using var server = new StandInServer(IPAddress.Loopback, 0, false, untrusted);
            server.Start();
            using var stream = new MobileSslStream(new ConnectionEndPoint("localhost", "127.0.0.1", server.Port), new SocketFactory(), 5, 5000, 5000);

            // AuthenticateAsClient may wrap the failure, so ThrowsAny is used and the
            // AuthenticationException is searched for among the inner exceptions.
            var exception = Assert.ThrowsAny<Exception>(() => stream.AuthenticateAsClient());

            Assert.NotNull(exception.FindInnerException<AuthenticationException>());
        }

        [Theory]
        [InlineData("")]
        [InlineData("127.0.0.2")]
        public void ACertificateIssuedForAnotherNameIsRefusedWithOrWithoutAHost(string host)
        {
            // The server listens on a second loopback address with the certificate LoadCertificate
            // returns. Both an empty host and a host equal to the IP are refused, so the check
            // does not depend on a host name being set.
            using var server = new StandInServer(IPAddress.Parse("127.0.0.2"), 0, false, StandInServer.LoadCertificate());
            server.Start();
            using var stream = new MobileSslStream(new ConnectionEndPoint(host, "127.0.0.2", server.Port), new SocketFactory(), 5, 5000, 5000);

            var exception = Assert.ThrowsAny<Exception>(() => stream.AuthenticateAsClient());

            Assert.NotNull(exception.FindInnerException<AuthenticationException>());
        }

        [Fact]
        public void NetworkErrorsAreSortedIntoIgnoredWarnedAndReported()
        {
            var logger = new RecordingLogger();

            // A connection reset inside an AggregateException produces no log line at all; the
            // first expected line comes from the denied case.
            NetworkErrorHandler.Handle(new AggregateException(new SocketException((int)SocketError.ConnectionReset)), "reset", logger);
            // An access-denied socket error inside an IOException gives a WARN with the given
            // message, plus an ERROR naming the socket error code.
            NetworkErrorHandler.Handle(new IOException("x", new SocketException((int)SocketError.AccessDenied)), "denied", logger);
            NetworkErrorHandler.Handle(new IOException("Remote prematurely closed connection"), "closed", logger);
            NetworkErrorHandler.Handle(new InvalidOperationException("This operation is only allowed using a successfully authenticated context"), "context", logger);
            // An AuthenticationException whose inner exception is a MonoBtlsException is only
            // warned, while a plain AuthenticationException and an unlisted IOException are logged
            // as errors.
            NetworkErrorHandler.Handle(new AuthenticationException("tls", new Mono.Btls.MonoBtlsException()), "mono", logger);
            NetworkErrorHandler.Handle(new AuthenticationException("tls"), "other tls", logger);
            NetworkErrorHandler.Handle(new IOException("Broken pipe"), "other io", logger);

            Assert.Equal(new[]
            {
                "WARN denied", "ERROR SocketErrorCode: [AccessDenied] Permission denied", "WARN Specific IOException has been handled. Report will not be sent to cBraltar. Error message: closed",
                "WARN Specific InvalidOperationException has been handled. Report will not be sent to cBraltar. Error message: context",
                "WARN mono", "ERROR other tls", "ERROR other io"
            }, logger.Lines);
        }

        [Theory]
        [InlineData("MobileAuthenticatedStream", true)]
        [InlineData("SslStream", false)]
        public void OnlyADisposedAuthenticatedStreamIsTreatedAsAnExpectedError(string objectName, bool handled)
        {
            var logger = new RecordingLogger();

            // Only an ObjectDisposedException for MobileAuthenticatedStream counts as expected; it
            // is logged at INFO and returns true, while the other name returns false and logs
            // nothing.
            var result = NetworkErrorHandler.TryHandleObjectDisposedException(
                new AggregateException(new ObjectDisposedException(objectName)), "disposed", logger);

            Assert.Equal(handled, result);
            Assert.Equal(handled ? new[] { "INFO disposed" } : new string[0], logger.Lines);
        }

        /// <summary>
        /// Drops format arguments and exceptions and keeps only the level and message, which is all
        /// the assertions compare.
        /// </summary>
        private sealed class RecordingLogger : ILogger
        {
            public List<string> Lines { get; } = new List<string>();

            public void Trace(string message, params object[] args) => Lines.Add("TRACE " + message);
            public void Debug(string message, params object[] args) => Lines.Add("DEBUG " + message);
            public void Info(string message, params object[] args) => Lines.Add("INFO " + message);
            public void InfoException(Exception exception, string message) => Lines.Add("INFO " + message);
            public void Warn(string message, params object[] args) => Lines.Add("WARN " + message);
            public void Warn(Exception exception, string message) => Lines.Add("WARN " + message);
            public void Error(string message, params object[] args) => Lines.Add("ERROR " + message);
            public void Error(Exception exception, string message) => Lines.Add("ERROR " + message);
            public void DevError(string message) => Lines.Add("DEVERROR " + message);
        }
    }
}

namespace Mono.Btls
{
    /// <summary>
    /// Named as the TLS error Mono's runtime reports.
    /// </summary>
    public class MonoBtlsException : System.Exception
    {
    }
}
