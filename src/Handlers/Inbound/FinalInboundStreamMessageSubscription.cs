/*
 * Narrows a handler's MessageReceived event to messages of type T and raises them again as
 * Received. It attaches to the event when it is constructed.
 */
using System;

using Common.Connection.Connection.Channel;

using Core.Framework.Extension.Extensions;

namespace Common.Connection.Handlers.Inbound
{
  public class FinalInboundStreamMessageSubscription<T> : IMessageSubscription<T>
  {
    public FinalInboundStreamMessageSubscription(INotifyMessageReceived finalInboundHandler)
    {
      finalInboundHandler.MessageReceived += OnMessageReceived;
    }

    private void OnMessageReceived(IInboundPipelineMessage pipelineMessage)
    {
      // Messages that are not of type T are ignored; for example, On<SomeResponse> subscribers
      // never see a disconnect message.
      if(pipelineMessage is T typed)
        Received.Raise(typed);
    }

    public event Action<T> Received;
  }
}
