/*
 * Serializes outbound ProtoMessage envelopes to bytes. A SendProtoMessagePipelineMessage is
 * replaced by a SendBytesMessage built from the serializer's output for its envelope. Any other
 * message passes through unchanged, so byte messages from other handlers go on as they are.
 */
using Common.Connection.Connection.Channel;
using Common.Connection.Connection.Channel.Messages;
using Common.Connection.Connection.Pipelines;
using Common.Connection.Serialization;

namespace Common.Connection.Handlers.Outbound
{
  public class ProtoMessageToBytesHandler : IProtoMessageToBytesHandler
  {
    public ProtoMessageToBytesHandler(IProtoMessageSerializer protoMessageSerializer)
    {
      _protoMessageSerializer = protoMessageSerializer;
    }

    public void HandleOutboundStream(IOutboundHandlerContext context, IOutboundPipelineMessage message)
    {
      if(message is SendProtoMessagePipelineMessage protoMessage)
        HandleProtoMessagePipelineMessage(context, protoMessage);
      else
        context.SendOutboundStream(message);
    }

    private void HandleProtoMessagePipelineMessage(IPipelineHandlerContext context,
                                                   SendProtoMessagePipelineMessage message)
    {
      // The envelope message is replaced, not forwarded; only its serialized bytes go further.
      context.SendOutboundStream(new SendBytesMessage(_protoMessageSerializer.SerializeProtoMessageNew(message.ProtoMessage)));
    }

    private readonly IProtoMessageSerializer _protoMessageSerializer;
  }
}
