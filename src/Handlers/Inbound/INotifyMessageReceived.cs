/*
 * A single event whose handlers take an IInboundPipelineMessage.
 */
using System;
using Common.Connection.Connection.Channel;

namespace Common.Connection.Handlers.Inbound
{
  public interface INotifyMessageReceived
  {
    event Action<IInboundPipelineMessage> MessageReceived;
  }
}
