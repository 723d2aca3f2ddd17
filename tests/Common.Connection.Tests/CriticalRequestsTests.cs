/*
 * Tests the watchdog that guards critical requests. The first test runs against a TLS peer that
 * reads everything and never replies. Three seconds without received bytes lead to a proxy ping,
 * and one more second without bytes disconnects the manager with Timeout and fails the pending
 * request. The second test builds the watchdog by hand, with FakeTimers and a bytes event the test
 * raises itself, to step through when the wait and ping timers start and stop.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Common.Connection.Connection;
using Common.Connection.Connection.Channel.Messages;
using Common.Connection.Connection.PipelineFactories;
using Common.Connection.Connection.PipelineManagement;
using Common.Connection.Connection.ServerRequests;
using Common.Connection.Connection.Services;
using Common.Connection.Handlers.Inbound;
using Common.Domain.Connection;
using Core.Connection.Protobuf.CId.Messages;
using Core.Connection.Protobuf.Common;
using Core.Connection.Protobuf.Server.Common;
using Core.Container;
using ProtoBuf;
using ProxyServer;
using Xunit;
using static Common.Connection.Tests.ServerFixture;

namespace Common.Connection.Tests
{
    public class CriticalRequestsTests
    {
        [Fact]
        public async Task ACriticalRequestWithNoBytesForThreeSecondsSendsAPingAndOneSecondMoreDisconnectsWithTimeout()
        {
            using var container = ContainerTests.Build();
            using var peer = new SilentPeer();
            var manager = container.Resolve<IPipelineManagerFactory<ICIdPipelineFactory, IPipelineManager>>().Create("critical");
            // The watchdog is bound to this manager and learns about each request through
            // OnRequestSent.
            var watchdog = container.Resolve<IFactory<IPipelineManager, ICriticalRequestsTimeoutService>>().Create(manager);
            var detector = container.Resolve<ICriticalRequestsDetector>();
            var authenticated = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            var disconnected = new TaskCompletionSource<DisconnectReason>(TaskCreationOptions.RunContinuationsAsynchronously);
            await OnMain(() =>
            {
                manager.Authenticated += () => authenticated.TrySetResult();
                manager.Disconnected += reason => disconnected.TrySetResult(reason);
                manager.Connect(new ConnectToEndPointMessage(new ConnectionEndPoint("localhost", "127.0.0.1", peer.Port)));
            });
            // Authenticated is expected even though the peer never sends a byte back.
            await authenticated.Task.WaitAsync(WaitLimit);

            // Timing starts before the request is sent, so the elapsed time covers the
            // three-second wait plus the one-second ping wait.
            var watch = Stopwatch.StartNew();
            var completion = await OnMain(() =>
            {
                var request = new ProtoCIDGetGuiSettingsReq();
                var sent = manager.SendRequest(request);
                // Checks that the detector classes this request as critical, so a change in that
                // classification shows up here rather than as a missing timeout.
                Assert.True(detector.IsCriticalRequest(request));
                watchdog.OnRequestSent(sent);
                return Completion(sent);
            });

            Assert.Equal(DisconnectReason.Timeout, await disconnected.Task.WaitAsync(WaitLimit));
            // The lower bound is the three plus one seconds less a small margin; the upper bound
            // allows for slow machines.
            Assert.InRange(watch.Elapsed, TimeSpan.FromSeconds(3.9), TimeSpan.FromSeconds(10));
            Assert.Equal(OperationResult.ConnectionError, (await completion).Result.OperationResult);
            // After the upgrade head, the peer must have received exactly two frames: the settings
            // request and then a single proxy ping.
            Assert.Equal(new[] { new ProtoCIDGetGuiSettingsReq().PayloadType, new ProtoProxyPingReq().PayloadType }, peer.PayloadTypes());
        }

        [Fact]
        public void ReceivedBytesRestartTheWaitAndTheLastCompletionStopsTheTimers()
        {
            using var container = ContainerTests.Build();
            var manager = container.Resolve<IPipelineManagerFactory<ICIdPipelineFactory, IPipelineManager>>().Create("rules");
            var timers = new FakeTimers();
            var bytes = new BytesSource();
            // The watchdog creates its timers in the constructor. The intervals asserted below
            // confirm that the first is the one-second ping timer and the second is the
            // three-second wait timer.
            var watchdog = new CriticalRequestsTimeoutService(manager, timers, bytes);
            var (ping, wait) = (timers.Created[0], timers.Created[1]);
            var final = new FinalInboundHandler();

            // Bytes arriving while no critical request is pending must not start the wait.
            bytes.RaiseInMainThread();
            Assert.False(wait.IsStarted);
            watchdog.OnRequestSent(new ServerRequest("1", final, new ProtoErrorCodeTranslator()));
            // A second request while the wait is already running does not restart it, so Starts
            // stays at 1.
            watchdog.OnRequestSent(new ServerRequest("2", final, new ProtoErrorCodeTranslator()));
            Assert.Equal((TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(1), 1), (wait.Interval, ping.Interval, wait.Starts));
            // The wait expiring starts the ping timer and stops the wait.
            wait.Fire();
            Assert.Equal((true, false), (ping.IsStarted, wait.IsStarted));
            // Received bytes stop the pending ping and restart the wait, which raises its Starts
            // to 2.
            bytes.RaiseInMainThread();
            Assert.Equal((false, true, 2), (ping.IsStarted, wait.IsStarted, wait.Starts));
            // The reply to request 1 reaches the final handler, but request 2 is still open, so
            // the wait keeps running.
            final.HandleInboundStream(null, new ReceivedResponseOrEventPipelineMessage(new ProtoServerTimeRes(), "1"));
            Assert.True(wait.IsStarted);
            // Once the last open request is answered, both timers are stopped.
            final.HandleInboundStream(null, new ReceivedResponseOrEventPipelineMessage(new ProtoServerTimeRes(), "2"));
            Assert.Equal((false, false), (ping.IsStarted, wait.IsStarted));
        }

        private sealed class BytesSource : ISocketBytesReceivedEventSource
        {
            public event Action BytesReceived;

            /// <summary>
            /// Raises BytesReceived synchronously on the calling thread.
            /// </summary>
            public void RaiseInMainThread() => BytesReceived?.Invoke();
        }

        /// <summary>
        /// A TLS peer that reads everything and answers nothing.
        /// </summary>
        private sealed class SilentPeer : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system pick a free port, which is read back through Port.
            /// </summary>
            private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            /// <summary>
            /// Holds every byte received. It is locked because AcceptAsync writes from another
            /// thread while PayloadTypes reads.
            /// </summary>
            private readonly MemoryStream _received = new MemoryStream();

            public SilentPeer()
            {
                _listener.Start();
                // The accept loop runs in the background and serves only the first client.
                _ = AcceptAsync();
            }

            public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

            /// <summary>
            /// The payload types of the frames after the upgrade request.
            /// </summary>
            public List<uint> PayloadTypes()
            {
                var payloadTypes = new List<uint>();
                lock (_received)
                {
                    var bytes = _received.ToArray();
                    // The HTTP upgrade head ends at the first blank line, and frames start four
                    // bytes after the start of its CRLFCRLF marker.
                    var headLength = Encoding.ASCII.GetString(bytes).IndexOf("\r\n\r\n") + 4;
                    var stream = new MemoryStream(bytes, headLength, bytes.Length - headLength);
                    while (stream.Position < stream.Length)
                    {
                        // Each frame is a varint length followed by that many bytes. ReadExactly
                        // throws if the peer received only part of a frame.
                        var frame = new byte[ProtoReader.DirectReadVarintInt32(stream)];
                        stream.ReadExactly(frame);
                        var body = new MemoryStream(frame);
                        // A leading varint inside the frame is read and discarded before the rest
                        // deserializes as a ProtoMessage.
                        ProtoReader.DirectReadVarintInt32(body);
                        payloadTypes.Add(Serializer.Deserialize<ProtoMessage>(body).PayloadType);
                    }
                }

                return payloadTypes;
            }

            public void Dispose() => _listener.Stop();

            private async Task AcceptAsync()
            {
                using var client = await _listener.AcceptTcpClientAsync();
                using var stream = new SslStream(client.GetStream());
                await stream.AuthenticateAsServerAsync(StandInServer.LoadCertificate());
                var buffer = new byte[4096];
                int length;
                // Reads until the client closes the stream, at which point ReadAsync returns 0.
                while ((length = await stream.ReadAsync(buffer)) > 0)
                    lock (_received)
                        _received.Write(buffer, 0, length);
            }
        }
    }
}
