/*
 * Drives pipeline managers resolved from a fresh container against the shared test server. It
 * checks event order, request results, the thread each completion lands on, and what the server
 * recorded for each connection. Manager calls and event subscriptions are made inside OnMain,
 * while the tests await results outside it. Each test disconnects its manager at the end so the
 * shared server is not left holding connections. The heartbeat test uses FakeTimers so that ticks
 * happen only when the test fires them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Common.Connection.Connection.Channel.Messages;
using Common.Connection.Connection.PipelineFactories;
using Common.Connection.Connection.PipelineManagement;
using Common.Connection.Connection.Services;
using Common.Connection.Maintenance;
using Common.Domain.Connection;
using Core.Connection.Protobuf.CId.Messages;
using Core.Connection.Protobuf.Common;
using Core.Connection.Protobuf.Server.Common;
using Core.Container;
using ProxyServer;
using Xunit;
using static Common.Connection.Tests.ServerFixture;

namespace Common.Connection.Tests
{
    /// <summary>
    /// Every class in this collection shares one ServerFixture instance, and xUnit runs tests of
    /// the same collection one after another rather than in parallel.
    /// </summary>
    [Collection(ServerCollection.Name)]
    public class ConnectionTests
    {
        private readonly ServerFixture _fixture;

        public ConnectionTests(ServerFixture fixture) => _fixture = fixture;

        [Fact]
        public async Task AManagerConnectsUpgradesAndGetsTheReplyToItsRequestOnTheMainThread()
        {
            using var container = ContainerTests.Build();
            var manager = container.Resolve<IPipelineManagerFactory<ICIdPipelineFactory, IPipelineManager>>().Create("ask");
            var events = new List<string>();
            // RunContinuationsAsynchronously keeps the awaiting test code from running inline
            // inside the Authenticated handler, on the thread that raised it.
            var authenticated = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            // Both handlers are attached in the same main-thread call that starts Connect, so
            // neither event can fire before its handler exists.
            await OnMain(() =>
            {
                // State is read inside the handler. The expected entries below show it is still
                // Connecting when Connected fires, and Connected only by the time Authenticated
                // fires.
                manager.Connected += endPoint => events.Add($"Connected {endPoint.Port} {manager.State}");
                manager.Authenticated += () =>
                {
                    events.Add($"Authenticated {manager.State}");
                    authenticated.TrySetResult();
                };
                manager.Connect(new ConnectToEndPointMessage(EndPoint(_fixture.Server)));
            });
            // WaitLimit bounds the wait, so a connection that never authenticates fails the test
            // instead of hanging it.
            await authenticated.Task.WaitAsync(WaitLimit);

            var mainThread = await OnMain(() => Thread.CurrentThread);
            var request = await OnMain(() =>
            {
                var sent = manager.SendRequest(new ProtoServerTimeReq());
                sent.Success += () => events.Add("Success");
                // Success is attached before the call returns. The request is returned together
                // with its completion task so its ClientMessageId can be checked later.
                return (sent, Completion(sent));
            });
            var (result, thread) = await request.Item2;
            // Adding Completed through OnMain after the completion was awaited checks that Success
            // was recorded before control came back to the main thread.
            await OnMain(() => events.Add("Completed"));

            Assert.Equal(new[] { $"Connected {_fixture.Server.Port} Connecting", "Authenticated Connected", "Success", "Completed" }, events);
            Assert.Equal(OperationResult.Ok, result.OperationResult);
            // ServerTimestamp is in Unix milliseconds and must lie within the last minute, so a
            // clock or unit mismatch fails here.
            var serverTime = DateTimeOffset.FromUnixTimeMilliseconds(Assert.IsType<ProtoServerTimeRes>(result.Response).ServerTimestamp);
            Assert.InRange(serverTime, DateTimeOffset.UtcNow.AddMinutes(-1), DateTimeOffset.UtcNow);
            // The first request sent on a new manager gets client message id 1.
            Assert.Equal("1", request.sent.ClientMessageId);
            Assert.Same(mainThread, thread);
            // The server's own record must show this connection with the expected proxy protocol
            // and exactly one request.
            Assert.Contains(await ConnectionsAsync(_fixture.Server), connection =>
                connection.GetProperty("ProxyProtocol").GetString() == "uproxy-v1" && connection.GetProperty("Requests").GetInt32() == 1);
            await OnMain(() => manager.Disconnect(DisconnectReason.UserRequest));
        }

        /// <summary>
        /// The plain server answers the settings request with its unsupported-request code and
        /// raises no maintenance event. The maintenance server answers with
        /// SERVER_IS_UNDER_MAINTENANCE, and the event source fires once.
        /// </summary>
        [Theory]
        [InlineData(false, StandInServer.UnsupportedRequestErrorCode, 0)]
        [InlineData(true, nameof(ProtoCSErrorCode.SERVER_IS_UNDER_MAINTENANCE), 1)]
        public async Task AnErrorReplyCompletesWithErrorAndOnlyTheMaintenanceCodeRaisesTheMaintenanceEvent(
            bool underMaintenance, string errorCode, int maintenanceEvents)
        {
            using var container = ContainerTests.Build();
            var maintenance = 0;
            // The counter hangs on the event source of this container, which is the same container
            // the manager below is built from.
            container.Resolve<IMaintenanceErrorResponseEventSource>().MaintenanceErrorResponseReceived += () => maintenance++;
            var manager = await ConnectAsync<ICIdPipelineFactory>(container, underMaintenance ? _fixture.MaintenanceServer : _fixture.Server);

            // OnMain yields the completion task, so the first await gets that task and the second
            // waits for the (result, thread) pair.
            var (result, _) = await await OnMain(() => Completion(manager.SendRequest(new ProtoCIDGetGuiSettingsReq())));
            // Disconnecting before the asserts releases the connection even when one of the
            // asserts fails.
            await OnMain(() => manager.Disconnect(DisconnectReason.UserRequest));

            Assert.Equal(OperationResult.Error, result.OperationResult);
            Assert.Equal(errorCode, Assert.IsType<ProtoErrorRes>(result.Response).ErrorCode);
            Assert.Equal(maintenanceEvents, maintenance);
        }

        [Fact]
        public async Task DisconnectRaisesDisconnectedOnceAndFailsTheRequestsStillWaiting()
        {
            using var container = ContainerTests.Build();
            var manager = await ConnectAsync<ICIdPipelineFactory>(container, _fixture.Server);
            var reasons = new List<DisconnectReason>();

            // Subscribing, sending and disconnecting run in one main-thread call, so the request
            // is still unanswered when Disconnect runs.
            var unanswered = await OnMain(() =>
            {
                manager.Disconnected += reasons.Add;
                var request = Completion(manager.SendRequest(new object()));
                manager.Disconnect(DisconnectReason.UserRequest);
                return request;
            });
            var (result, _) = await unanswered;
            // An empty main-thread call lets anything already queued for the main thread run
            // first, so a late second Disconnected would show up in reasons.
            await OnMain(() => { });

            Assert.Equal(OperationResult.ConnectionError, result.OperationResult);
            Assert.Equal(new[] { DisconnectReason.UserRequest }, reasons);
            Assert.Equal(ConnectionState.Disconnected, manager.State);
        }

        [Fact]
        public async Task AServerDropRaisesAnUnplannedDropAndFailsTheRequestsStillWaiting()
        {
            using var container = ContainerTests.Build();
            var manager = await ConnectAsync<ICIdPipelineFactory>(container, _fixture.Server);
            // Reason and State are captured together inside the handler, which shows whether the
            // state had already become Disconnected when the event was raised.
            var dropped = new TaskCompletionSource<(DisconnectReason, ConnectionState)>(TaskCreationOptions.RunContinuationsAsynchronously);

            var unanswered = await OnMain(() =>
            {
                manager.Disconnected += reason => dropped.TrySetResult((reason, manager.State));
                var request = Completion(manager.SendRequest(new object()));
                // One frame whose payload type is not the envelope's: the server closes the connection.
                manager.SendMessage(new SendBytesMessage(new PlainBuffer(new byte[] { 1, 7 })));
                return request;
            });

            Assert.Equal((DisconnectReason.UnplannedDrop, ConnectionState.Disconnected), await dropped.Task.WaitAsync(WaitLimit));
            Assert.Equal(OperationResult.ConnectionError, (await unanswered).Result.OperationResult);
            await OnMain(() => manager.Disconnect(DisconnectReason.UserRequest));
        }

        [Fact]
        public async Task ARequestWithNoConnectionFailsOnTheMainThread()
        {
            using var container = ContainerTests.Build();
            var manager = container.Resolve<IPipelineManagerFactory<ICIdPipelineFactory, IPipelineManager>>().Create("none");
            var mainThread = await OnMain(() => Thread.CurrentThread);

            // Even with no connection, the failure is delivered on the main thread.
            var (result, thread) = await await OnMain(() => Completion(manager.SendRequest(new ProtoServerTimeReq())));

            Assert.Equal(OperationResult.ConnectionError, result.OperationResult);
            Assert.Same(mainThread, thread);
        }

        [Fact]
        public async Task AProxyPingCarriesNoCommandIdAndCompletesOffTheMainThread()
        {
            using var container = ContainerTests.Build();
            var manager = await ConnectAsync<ICIdProxyLatencyMeasurePipelineFactory>(container, _fixture.Server);
            var mainThread = await OnMain(() => Thread.CurrentThread);

            // Unlike the other tests, SendRequest is called from the test thread rather than
            // through OnMain, and the reply is expected to complete on a thread other than the
            // main one.
            var request = manager.SendRequest(new ProtoProxyPingReq());
            var (result, thread) = await Completion(request);
            manager.Disconnect(DisconnectReason.UserRequest);

            // Ping requests carry no client message id, unlike regular requests, which are
            // numbered from 1.
            Assert.Null(request.ClientMessageId);
            Assert.Equal(OperationResult.Ok, result.OperationResult);
            Assert.IsType<ProtoProxyPingRes>(result.Response);
            Assert.NotSame(mainThread, thread);
        }

        [Fact]
        public async Task TheHeartbeatSendsAnEventOnEachTickUntilStopped()
        {
            using var container = ContainerTests.Build();
            var manager = await ConnectAsync<ICIdPipelineFactory>(container, _fixture.Server);
            // With FakeTimers the heartbeat timer ticks only when Fire is called, so the test
            // decides the exact number of ticks.
            var timers = new FakeTimers();
            var heartbeat = new HeartbeatService(timers, manager);

            heartbeat.Start();
            // A second Start must not create another timer; Assert.Single below checks that
            // exactly one exists.
            heartbeat.Start();
            var timer = Assert.Single(timers.Created);
            timer.Fire();
            timer.Fire();
            heartbeat.Stop();
            // FakeTimer.Fire invokes Tick even after Stop, so this tick checks that the heartbeat
            // service itself ignores ticks once stopped, and the server count stays at 2.
            timer.Fire();
            // A full request round trip after the ticks lets the earlier heartbeats reach the
            // server before its counters are read.
            await await OnMain(() => Completion(manager.SendRequest(new ProtoServerTimeReq())));

            Assert.Equal(TimeSpan.FromSeconds(60), timer.Interval);
            Assert.False(heartbeat.IsStarted);
            Assert.Contains(await ConnectionsAsync(_fixture.Server), connection =>
                connection.GetProperty("Heartbeats").GetInt32() == 2 && connection.GetProperty("Requests").GetInt32() == 1);
            await OnMain(() => manager.Disconnect(DisconnectReason.UserRequest));
        }
    }
}
