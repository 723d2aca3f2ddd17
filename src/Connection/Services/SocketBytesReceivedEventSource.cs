/*
 * Singleton relay for received-bytes notifications. RaiseInMainThread does not raise BytesReceived
 * directly; it queues Raise on the main-thread dispatcher at low priority and returns. Subscribers
 * such as the critical request timeout service are therefore called from the dispatcher rather
 * than from the caller.
 */
using System;
using Core.Container.Attributes;
using Core.Framework.Extension.Cancellation;
using Core.Framework.Extension.Extensions;
using Core.Framework.Extension.Threading;

namespace Common.Connection.Connection.Services
{
    [Export(Core.Container.Attributes.InstanceKind.Singleton, typeof(ISocketBytesReceivedEventSource))]
    public class SocketBytesReceivedEventSource : ISocketBytesReceivedEventSource
    {
        private readonly IMainThreadDispatcher _mainThreadDispatcher;

        public SocketBytesReceivedEventSource(IMainThreadDispatcher mainThreadDispatcher)
        {
            _mainThreadDispatcher = mainThreadDispatcher;
        }

        public void RaiseInMainThread()
        {
            _mainThreadDispatcher.ExecuteAsync(Raise, DispatcherPriority.Low, PublicCancellationToken.None);
        }

        public event Action BytesReceived;

        private void Raise()
        {
            // With no subscribers, the null-conditional call does nothing.
            BytesReceived?.Raise();
        }
    }
}
