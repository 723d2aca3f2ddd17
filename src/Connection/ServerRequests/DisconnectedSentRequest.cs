/*
 * Server request that finishes with a connection error and sends nothing. The constructor queues a
 * main-thread action that raises Complete with ConnectionError and no response. Because the raise
 * is queued rather than immediate, callers can still subscribe to Complete after construction and
 * receive it.
 */
using System;
using Common.Domain.Connection;
using Core.Container.Attributes;
using Core.Framework.Extension.Cancellation;
using Core.Framework.Extension.Extensions;
using Core.Framework.Extension.Threading;
using InstanceKind = Core.Container.Attributes.InstanceKind;

namespace Common.Connection.Connection.ServerRequests
{
    [Export(InstanceKind.Instance, typeof(DisconnectedSentRequest))]
    public sealed class DisconnectedSentRequest : IServerRequest
    {
        public DisconnectedSentRequest(IMainThreadDispatcher mainThreadDispatcher)
        {
            var connectionErrorResult = new OperationResultArgs(OperationResult.ConnectionError, null);
            mainThreadDispatcher.ExecuteAsync(() =>
            {
                Complete.Raise(connectionErrorResult);
            }, DispatcherPriority.Normal, PublicCancellationToken.None);
        }

        public event Action<OperationResultArgs> Complete;

        public event Action Success;

        public string ClientMessageId { get; }
    }
}
