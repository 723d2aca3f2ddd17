/*
 * Wraps outbound requests in a ProtoMessage envelope. For a SendRequestMessage, the mapper must
 * know the request's type. If it does, the payload type it gives and the request's command id are
 * passed to the serializer, and the resulting envelope is sent on as a
 * SendProtoMessagePipelineMessage, ready to be turned into bytes. Requests of unmapped types are
 * logged as warnings and dropped. Every other message is forwarded unchanged.
 */
using Common.Connection.Connection.Channel;
using Common.Connection.Connection.Channel.Messages;
using Common.Connection.Connection.Pipelines;
using Common.Connection.Serialization;

using Core.Container.Attributes;
using Core.Connection.Protobuf.Common;
using Core.Framework.Extension.Application.Instrumentation.Log;

namespace Common.Connection.Handlers.Outbound
{
  [Export(InstanceKind.TransientSingleton, typeof(IProtoToProtoMessageHandler))]
  public class ProtoToProtoMessageHandler : IProtoToProtoMessageHandler
  {
    public ProtoToProtoMessageHandler(IProtoMessageMapper protoMessageMapper, IProtoMessageSerializer protoMessageSerializer, ILogger logger)
    {
      _logger = logger;
      _protoMessageMapper = protoMessageMapper;
      _protoMessageSerializer = protoMessageSerializer;
    }

    public void HandleOutboundStream(IOutboundHandlerContext context, IOutboundPipelineMessage message)
    {
      if(message is SendRequestMessage requestMessage)
      {
        var protoMessage = requestMessage.ProtoRequest;
        // An unmapped request is neither sent nor forwarded; the warning is the only trace it
        // leaves.
        if(_protoMessageMapper.HasPayloadType(protoMessage))
        {
          var protoMessagePipelineMessage = new SendProtoMessagePipelineMessage(MakeProtoMessage(protoMessage, requestMessage.CmdId));
          context.SendOutboundStream(protoMessagePipelineMessage);
        }
        else
          LogUnrecognizedMessage(protoMessage);
      }
      else
        context.SendOutboundStream(message);
    }

    private void LogUnrecognizedMessage(object message) { _logger.Warn("Message of type {0} is not recognized.", message.GetType()); }

    private ProtoMessage MakeProtoMessage(object protoObject, string cmdId)
    {
      // This lookup relies on the HasPayloadType check above having passed for the same object.
      var payloadType = _protoMessageMapper.GetPayloadTypeForMessage(protoObject);
      return _protoMessageSerializer.WrapInProtoMessage(protoObject, cmdId, payloadType);
    }

    private readonly ILogger _logger;
    private readonly IProtoMessageMapper _protoMessageMapper;
    private readonly IProtoMessageSerializer _protoMessageSerializer;
  }
}
