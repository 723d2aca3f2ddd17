/*
 * Carries outbound messages to a TLS stream and reports connection progress and read results into
 * the inbound chain. Connect creates the stream and sends ConnectedMessage, then authenticates and
 * sends AuthenticatedMessage. A ConnectToEndPointMessage must therefore come before any
 * StartReadMessage or SendBytesMessage, because _sslStream stays null until then. Each
 * StartReadMessage issues exactly one read into a buffer shared by all reads, so only one read may
 * be outstanding at a time. Received bytes are copied into a rented pooled buffer, which the
 * inbound chain owns until a ReceivedBytesHandledMessage brings it back here to be released.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Common.Connection.Connection.Channel.Messages;
using Common.Connection.Connection.Factories;
using Common.Connection.Connection.Pipelines;
using Common.Connection.Connection.Services;
using Common.Connection.Connection.Sockets;
using Core.Framework.Extension.Application.Instrumentation.Log;
using Core.Framework.Extension.Extensions;

namespace Common.Connection.Connection.Channel
{
    /// <summary>
    /// The end of the outbound chain: a TLS connection to one end point. Connecting and writing
    /// run on the caller's thread, so the pipeline's queue keeps them in order; a read runs in the
    /// background and sends what it got inbound. A failure while connecting or writing is thrown.
    /// </summary>
    public sealed class NetworkChannel : INetworkChannel
    {
        /// <summary>
        /// Given in seconds to the TLS stream for the handshake.
        /// </summary>
        public const int AuthenticateTimeoutInSeconds = 10;
        /// <summary>
        /// Read and write timeouts are given in milliseconds: 30 seconds for reads and 10 seconds
        /// for writes.
        /// </summary>
        public const int ReadTimeoutInMilliseconds = 30000;
        public const int WriteTimeoutInMilliseconds = 10000;
        /// <summary>
        /// One read delivers at most 64 KiB, so a larger arrival comes in several reads.
        /// </summary>
        public const int ReadBufferSize = 65536;

        private readonly IPipeline _pipeline;
        private readonly ISocketFactory _socketFactory;
        private readonly IBufferPoolService _bufferPoolService;
        private readonly ISocketBytesReceivedEventSource _socketBytesReceivedEventSource;
        private readonly ILogger _logger;
        /// <summary>
        /// Shared by every read. Its contents are copied out in OnRead before the bytes go inbound.
        /// </summary>
        private readonly byte[] _readBuffer = new byte[ReadBufferSize];

        /// <summary>
        /// Null until a ConnectToEndPointMessage has been handled.
        /// </summary>
        private ISslStream _sslStream;
        /// <summary>
        /// Volatile because Close writes it on the sender's thread, while OnRead reads it in a task
        /// continuation.
        /// </summary>
        private volatile bool _isClosed;

        public NetworkChannel(IPipeline pipeline, ISocketFactory socketFactory, IBufferPoolService bufferPoolService,
            ISocketBytesReceivedEventSource socketBytesReceivedEventSource, ILogger logger)
        {
            _pipeline = pipeline;
            _socketFactory = socketFactory;
            _bufferPoolService = bufferPoolService;
            _socketBytesReceivedEventSource = socketBytesReceivedEventSource;
            _logger = logger;
        }

        public void HandleOutboundStream(IOutboundPipelineMessage message)
        {
            switch (message)
            {
                case ConnectToEndPointMessage connectMessage:
                    Connect(connectMessage.EndPoint);
                    break;
                case StartReadMessage _:
                    StartRead();
                    break;
                case SendBytesMessage sendBytesMessage:
                    // The write blocks until it is done, so bytes reach the stream in the order
                    // the messages were sent. The pooled buffer is released only after writing.
                    _sslStream.WriteAsync(sendBytesMessage.Buffer.Bytes, 0, sendBytesMessage.Buffer.Length, CancellationToken.None)
                              .GetAwaiter().GetResult();
                    sendBytesMessage.Dispose();
                    break;
                case ReceivedBytesHandledMessage receivedBytesHandledMessage:
                    // Releases the pooled buffer that OnRead rented for these bytes.
                    receivedBytesHandledMessage.Dispose();
                    break;
                case DisconnectMessage _:
                    Close();
                    break;
            }
        }

        private void Connect(ConnectionEndPoint endPoint)
        {
            _sslStream = new MobileSslStream(endPoint, _socketFactory, AuthenticateTimeoutInSeconds,
                ReadTimeoutInMilliseconds, WriteTimeoutInMilliseconds);
            // Sent before the TLS handshake: the socket is up but not yet authenticated.
            _pipeline.SendInboundStream(new ConnectedMessage(endPoint));

            // Blocks until the handshake ends. If it throws, the exception leaves
            // HandleOutboundStream and no AuthenticatedMessage is sent.
            _sslStream.AuthenticateAsClient();
            _pipeline.SendInboundStream(new AuthenticatedMessage());
        }

        private void StartRead()
        {
            // The returned task is not awaited here; its outcome, data or fault, is handled in
            // OnRead.
            _sslStream.ReadAsync(_readBuffer, 0, _readBuffer.Length, CancellationToken.None).ContinueWith(OnRead);
        }

        private void OnRead(Task<int> read)
        {
            // A read that ends because the connection was closed here is not reported again.
            if (_isClosed)
                return;

            if (read.IsFaulted)
            {
                OnReadFailed(read.Exception);
                return;
            }

            var length = read.Result;
            // Zero bytes means the server closed its side. StoppedReceivingBytesMessage and then
            // DisconnectedMessage are sent, and no further read starts.
            if (length == 0)
            {
                _logger.Info("The server closed the connection");
                _pipeline.SendInboundStream(new StoppedReceivingBytesMessage());
                _pipeline.SendInboundStream(new DisconnectedMessage());
                return;
            }

            // For example, a 1200-byte read rents a 1200-byte buffer and copies those bytes. This
            // frees _readBuffer for the next read.
            var buffer = _bufferPoolService.Rent(length);
            Array.Copy(_readBuffer, buffer.Bytes, length);
            // Raised before the bytes enter the inbound chain.
            _socketBytesReceivedEventSource.RaiseInMainThread();
            // No new read is started here; the next read needs another StartReadMessage.
            _pipeline.SendInboundStream(new ReceivedBytesMessage(buffer));
        }

        private void OnReadFailed(Exception exception)
        {
            // Only a SocketException inside the exception whose code equals
            // NetworkErrorHandler.NotFatalSocketError counts as non-fatal. That case sends no
            // DisconnectedMessage.
            if (exception.FindInnerException<SocketException>()?.SocketErrorCode == NetworkErrorHandler.NotFatalSocketError)
            {
                _pipeline.SendInboundStream(new NonFatalReadExceptionMessage());
                return;
            }

            // Any other read failure is handed to NetworkErrorHandler with the logger and then
            // reported as a disconnection.
            NetworkErrorHandler.Handle(exception, "Read error occurred", _logger);
            _pipeline.SendInboundStream(new DisconnectedMessage());
        }

        private void Close()
        {
            // Set before the stream is disposed, so the read that the disposal ends is dropped in
            // OnRead and not reported twice.
            _isClosed = true;
            // The null-conditional call lets a disconnect arrive before any connect.
            _sslStream?.Dispose();
            // DisconnectedMessage is sent from here, because OnRead ignores the read that closing
            // ends.
            _pipeline.SendInboundStream(new DisconnectedMessage());
        }
    }
}
