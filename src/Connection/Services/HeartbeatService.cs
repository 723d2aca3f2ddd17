/*
 * Sends a heartbeat event through the pipeline manager on a timer with a 60-second interval,
 * created by Start and torn down by Stop.
 */
using Common.Connection.Connection.Channel.Messages;
using Common.Connection.Connection.PipelineManagement;
using Core.Connection.Protobuf.Common;
using Core.Container.Attributes;
using Core.Framework.Extension.Extensions;
using Core.Framework.Extension.Threading.Timers;
using Core.Framework.Extension.Threading.Timers.PowerConsuming;

namespace Common.Connection.Connection.Services
{
    [Export(Core.Container.Attributes.InstanceKind.Instance, typeof(IHeartbeatService))]
    public class HeartbeatService : IHeartbeatService
    {
        private readonly IPipelineManager _pipelineManager;
        private readonly IPowerConsumingMainThreadTimerFactory _timerFactory;
        private IPowerConsumingMainThreadTimer _timer;

        public HeartbeatService(IPowerConsumingMainThreadTimerFactory timerFactory, IPipelineManager pipelineManager)
        {
            _timerFactory = timerFactory;
            _pipelineManager = pipelineManager;
        }

        public bool IsStarted { get; private set; }

        public void Start()
        {
            // Repeated Start calls are ignored, so only one timer exists at a time.
            if (IsStarted)
                return;

            _timer = _timerFactory.Create(OnTick, 60.Seconds(), true);

            IsStarted = true;
        }

        public void Stop()
        {
            if (!IsStarted)
                return;

            // The timer is unsubscribed and disposed rather than stopped, so the next Start
            // creates a new one.
            _timer.Tick -= OnTick;
            _timer.Dispose();

            IsStarted = false;
        }

        private void OnTick()
        {
            // Each tick wraps a new heartbeat event in a SendRequestMessage.
            _pipelineManager.SendMessage(new SendRequestMessage(new ProtoHeartbeatEvent()));
        }
    }
}
