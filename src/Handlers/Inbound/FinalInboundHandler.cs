/*
 * Ends the inbound pipeline. Each message is raised through MessageReceived and is not forwarded
 * any further. On<T> hands out one cached subscription per requested type, created on first use,
 * and each subscription listens to MessageReceived and keeps only messages of that type.
 */
using Common.Connection.Connection.Channel;
using Common.Connection.Connection.Pipelines;
using System;
using System.Collections.Generic;

using Core.Container.Attributes;
using Core.Framework.Extension.Extensions;

namespace Common.Connection.Handlers.Inbound
{
  [Export(InstanceKind.TransientSingleton, typeof(IFinalInboundHandler))]
  public sealed class FinalInboundHandler : IFinalInboundHandler
  {
    public void HandleInboundStream(IInboundHandlerContext context, IInboundPipelineMessage message)
    {
      MessageReceived.Raise(message);
    }

    public IMessageSubscription<T> On<T>()
    {
      // The cast holds because the only value stored under typeof(T) is the
      // FinalInboundStreamMessageSubscription<T> created here. Repeated calls for the same T
      // return that same instance.
      return (IMessageSubscription<T>)_subscriptions.GetOrCreateItem(typeof(T),
                                                                          () =>
                                                                          {
                                                                            return new FinalInboundStreamMessageSubscription<T>(this);
                                                                          });
    }

    public event Action<IInboundPipelineMessage> MessageReceived;
    private readonly Dictionary<Type, object> _subscriptions = new Dictionary<Type, object>();
  }
}
