/*
 * Detects a stalled connection while critical requests are outstanding. It counts requests from
 * OnRequestSent until they complete. The first one starts a 3-second request timer, and bytes
 * received from the socket restart it. If that timer expires, a proxy ping request is sent and a
 * 1-second ping timer starts; if the ping timer expires before more bytes arrive, the pipeline is
 * disconnected with a Timeout reason. When the count returns to zero, both timers stop.
 */
using System;
using Common.Connection.Connection.PipelineManagement;
using Common.Domain.Connection;
using Common.Domain.Promises.Requests;
using Core.Connection.Protobuf.Server.Common;
using Core.Container.Attributes;
using Core.Framework.Extension.Application.Instrumentation.Log;
using Core.Framework.Extension.Extensions;
using Core.Framework.Extension.Implementation.Threading.Timers;
using Core.Framework.Extension.Threading.Timers;
using Core.Framework.Extension.Threading.Timers.PowerConsuming;
using InstanceKind = Core.Container.Attributes.InstanceKind;

namespace Common.Connection.Connection.Services
{
    [Export(InstanceKind.Instance, typeof(ICriticalRequestsTimeoutService))]
    public class CriticalRequestsTimeoutService : ICriticalRequestsTimeoutService, IDisposable
    {
        private static readonly ILogger _logger = LoggerFactory.GetClassLogger("CriticalRequestsTimeoutService");
        private readonly TimeSpan _criticalPingTimeout = 1.Second();
        private readonly IPowerConsumingMainThreadTimer _criticalPingTimer;
        private readonly TimeSpan _criticalRequestTimeout = 3.Seconds();
        private readonly IPowerConsumingMainThreadTimer _criticalRequestTimer;
        private readonly IPipelineManager _pipelineManager;
        private readonly ISocketBytesReceivedEventSource _socketBytesReceivedEventSource;
        /// <summary>
        /// Number of requests passed to OnRequestSent whose completion has not yet been reported;
        /// the timers are only started while it is above zero.
        /// </summary>
        private int _uncompletedRequestsCount;

        public CriticalRequestsTimeoutService(IPipelineManager pipelineManager,
            IPowerConsumingMainThreadTimerFactory timerFactory,
            ISocketBytesReceivedEventSource socketBytesReceivedEventSource)
        {
            _pipelineManager = pipelineManager;
            _socketBytesReceivedEventSource = socketBytesReceivedEventSource;

            _criticalPingTimer = timerFactory.Create(OnCriticalPingTimerTick, _criticalPingTimeout, false,
                TimerPriority.Normal, ScheduleMode.Strict);
            _criticalRequestTimer = timerFactory.Create(OnCriticalRequestTimerTick, _criticalRequestTimeout, false,
                TimerPriority.Normal, ScheduleMode.Strict);

            _socketBytesReceivedEventSource.BytesReceived += RestartTimerIfNeeded;
        }

        public void OnRequestSent(IServerRequest request)
        {
            _logger.Info("New critical request is send");
            _uncompletedRequestsCount++;
            request.OnComplete(OnRequestCompleted);

            // A request sent while either timer is already running does not restart it, so the
            // deadline keeps counting from the last received bytes or an earlier request.
            if (AreTimersStarted())
                return;

            _logger.Info("Start CriticalRequestTimer");
            _criticalRequestTimer.Start();
        }

        private bool AreTimersStarted()
        {
            return _criticalPingTimer.IsStarted || _criticalRequestTimer.IsStarted;
        }

        private void RestartTimerIfNeeded()
        {
            // Received bytes are ignored when nothing is pending, so traffic alone never starts
            // the timers.
            if (_uncompletedRequestsCount == 0)
                return;

            _logger.Info("Bytes were received from the socket. Restart timer");
            // Stopping both timers also cancels a pending ping timeout. For example, a request
            // sent at 0 s with silence pings at 3 s; a reply at 3.5 s restarts the request timer
            // to expire at 6.5 s instead of disconnecting at 4 s.
            StopTimers();
            _criticalRequestTimer.Start();
        }

        private void OnCriticalPingTimerTick()
        {
            _logger.Info("Critical ping timer tick. Disconnect");
            _criticalPingTimer.Stop();
            _pipelineManager.Disconnect(DisconnectReason.Timeout);
        }

        private void OnCriticalRequestTimerTick()
        {
            _logger.Info("Critical request timer tick. Send ProtoProxyPingReq");
            _criticalRequestTimer.Stop();
            // Any bytes that arrive after this ping reach RestartTimerIfNeeded, which stops the
            // ping timer before it can disconnect.
            _pipelineManager.SendRequest(new ProtoProxyPingReq());
            _criticalPingTimer.Start();
        }

        private void OnRequestCompleted(OperationResultArgs args)
        {
            _logger.Info("Critical request is completed");
            _uncompletedRequestsCount--;
            if (_uncompletedRequestsCount == 0)
            {
                _logger.Info("No processing requests. Stop timers");
                StopTimers();
            }
        }

        private void StopTimers()
        {
            if (_criticalPingTimer.IsStarted)
                _criticalPingTimer.Stop();
            if (_criticalRequestTimer.IsStarted)
                _criticalRequestTimer.Stop();
        }

        /// <summary>
        /// Unsubscribes from the byte event and timer ticks before disposing the timers, so no
        /// callback reaches a disposed service.
        /// </summary>
        public void Dispose()
        {
            _socketBytesReceivedEventSource.BytesReceived -= RestartTimerIfNeeded;
            _criticalRequestTimer.Tick -= OnCriticalRequestTimerTick;
            _criticalPingTimer.Tick -= OnCriticalPingTimerTick;

            _criticalRequestTimer.Dispose();
            _criticalPingTimer.Dispose();
        }
    }
}
