/*
 * Turns raw received bytes into typed inbound messages. Each received byte chunk is appended to a
 * buffer owned by this handler, and the buffer yields every complete frame now available. Each
 * frame is deserialized. If it is a ProtoMessage envelope, its payload is decoded into the type
 * the mapper registers for its payload type, and its client message id becomes the command id.
 * Decoded messages go down the pipeline before the original bytes message, which is always
 * forwarded too. A disconnect resets the buffer so that bytes from one connection never join
 * frames of the next.
 */
using System.Linq;

using Common.Connection.Connection.Channel;
using Common.Connection.Connection.Channel.Messages;
using Common.Connection.Connection.Network;
using Common.Connection.Connection.Pipelines;
using Common.Connection.Implementation.Connection;
using Common.Connection.Serialization;
using Common.Domain.Application.Configuration;

using Core.Container.Attributes;
using Core.Framework.Extension.Application.Configuration;
using Core.Framework.Extension.Application.Instrumentation.Log;
using Core.Framework.Extension.FileManagement;

namespace Common.Connection.Handlers.Inbound
{
  internal class BytesToProtoOrProtoMessageHandler : IBytesToProtoOrProtoMessageHandler
  {
    public BytesToProtoOrProtoMessageHandler(bool shouldThrow, IConnectionBufferFactory connectionBufferFactory, IProtoMessageSerializer protoMessageSerializer, IProtoMessageMapper protoMessageMapper, IBuildConfiguration buildConfiguration, ILogger logger)
    {
      _shouldThrow = shouldThrow;
      _protoMessageSerializer = protoMessageSerializer;
      _protoMessageMapper = protoMessageMapper;
      _buildConfiguration = buildConfiguration;
      _logger = logger;
      // One buffer per handler instance, so a frame split across several chunks is rebuilt from
      // bytes kept between calls.
      _connectionBuffer = connectionBufferFactory.CreateConnectionBufferForNewFrameProtocol();
    }

    public void HandleInboundStream(IInboundHandlerContext context, IInboundPipelineMessage message)
    {
      switch(message)
      {
        case ReceivedBytesMessage receivedBytesMessage:
          HandleReceivedBytesMessage(context, receivedBytesMessage);
          // Forwarded only after HandleReceivedBytesMessage has sent every decoded message, so
          // later handlers see the decoded messages first.
          context.SendInboundStream(message);
          break;

        case DisconnectedMessage _:
          HandleDisconnectedMessage();
          context.SendInboundStream(message);
          break;

        default:
          context.SendInboundStream(message);
          break;
      }
    }

    /// <summary>
    /// Drops any bytes of an incomplete frame so that they are not joined to data from a later
    /// connection.
    /// </summary>
    private void HandleDisconnectedMessage() { _connectionBuffer.Reset(); }

    private void HandleReceivedBytesMessage(IPipelineHandlerContext context,
                                            ReceivedBytesMessage receivedBytesMessage)
    {
      _connectionBuffer.Append(receivedBytesMessage.Buffer);
      // ToArray extracts all complete frames before any of them is deserialized or sent on.
      foreach(var message in _connectionBuffer.ExtractMessages().ToArray())
      {
        var protoObject = _protoMessageSerializer.DeserializeProtoObjectNew(message);
        // A null result means the payload type is unknown or decoding failed quietly; such frames
        // are skipped and the rest still go out.
        var responseOrEvent = CreatePipelineMessage(protoObject);
        if(responseOrEvent != null)
          context.SendInboundStream(responseOrEvent);
      }
    }

    private ReceivedResponseOrEventPipelineMessage CreatePipelineMessage(object protoObject)
    {
      if(protoObject is Core.Connection.Protobuf.Common.ProtoMessage protoMessage)
        return DeserializeContentAndCreatePipelineMessage(protoMessage);

      // Objects that are not envelopes are passed on as they are, with no command id.
      return new ReceivedResponseOrEventPipelineMessage(protoObject, null);
    }

    private ReceivedResponseOrEventPipelineMessage DeserializeContentAndCreatePipelineMessage(Core.Connection.Protobuf.Common.ProtoMessage message)
    {
      // Unknown payload types are logged and dropped, not passed on.
      if(!_protoMessageMapper.Contains(message.PayloadType))
      {
        _logger.Warn("Message with class id {0} is not recognized.", message.PayloadType);
        return null;
      }

      try
      {
        var type = _protoMessageMapper.GetTypeByPayloadType(message.PayloadType);
        var responseOrEvent = _protoMessageSerializer.DeserializeProtoObject(message, type);
        // An empty ClientMsgId and a null one both become a null command id, so responses and
        // unsolicited events look the same downstream.
        var cmdId = string.IsNullOrEmpty(message.ClientMsgId) ? null : message.ClientMsgId;
        return new ReceivedResponseOrEventPipelineMessage(responseOrEvent, cmdId);
      }
      catch(System.Exception e)
      {
        // With the throw flag or the test-tools setting on, a failure stops processing of the
        // chunk; otherwise only this frame is lost.
        if(_shouldThrow || _buildConfiguration.ShowTestTools)
          throw new System.Exception("Deserialization failed", e);

        _logger.Warn(e, "Internal data of ProtoMessage can not be deserialized. This message will be skipped");
        return null;
      }
    }

    private readonly IBuildConfiguration _buildConfiguration;
    private readonly IConnectionBuffer _connectionBuffer;
    private readonly ILogger _logger;
    private readonly IProtoMessageMapper _protoMessageMapper;
    private readonly IProtoMessageSerializer _protoMessageSerializer;
    private readonly bool _shouldThrow;
  }
}
