/*
 * Logs outbound requests before they go on, then forwards every message unchanged. Only
 * SendRequestMessage payloads whose type the mapper knows are logged. Types in
 * TraceLoggedProtoTypes go to trace level and all others to info level, tagged with the command
 * id. The class is also exported as a general IOutboundHandler.
 */
using Common.Connection.Connection.Channel;
using Common.Connection.Connection.Channel.Messages;
using Common.Connection.Connection.Pipelines;
using Common.Connection.Log;

using Core.Container.Attributes;
using Core.Framework.Extension.Application.Instrumentation.Log;
using System.Linq;

namespace Common.Connection.Handlers.Outbound
{
  [Export(InstanceKind.TransientSingleton, typeof(ISentMessageLogHandler), typeof(IOutboundHandler))]
  public class SentMessageLogHandler : ISentMessageLogHandler
  {
    public SentMessageLogHandler(IProtoMessageMapper protoMessageMapper, LoggerFactory loggerFactory,
                                 IProtoObjectLogger protoObjectLogger)
    {
      _logger = loggerFactory.GetLogger<SentMessageLogHandler>();
      _protoMessageMapper = protoMessageMapper;
      _protoObjectLogger = protoObjectLogger;
    }

    public void HandleOutboundStream(IOutboundHandlerContext context, IOutboundPipelineMessage message)
    {
      if(message is SendRequestMessage requestMessage)
      {
        var protoMessage = requestMessage.ProtoRequest;
        // Unmapped requests are not logged here, yet they are still forwarded below.
        if(_protoMessageMapper.HasPayloadType(protoMessage))
          LogProtoMessage(protoMessage, requestMessage.CmdId);
      }
      context.SendOutboundStream(message);
    }

    private void LogProtoMessage(object protoObject, string cmdId)
    {
      // The choice uses the payload's runtime type, as on the receive side, so a type is logged at
      // the same level both ways.
      if(ProtoLogLevelHelper.TraceLoggedProtoTypes.Contains(protoObject.GetType()))
        _logger.Trace("Sent#{0}: {1}", cmdId, _protoObjectLogger.GetLogMessageFor(protoObject));
      else
        _logger.Info("Sent#{0}: {1}", cmdId, _protoObjectLogger.GetLogMessageFor(protoObject));
    }

    private readonly ILogger _logger;
    private readonly IProtoMessageMapper _protoMessageMapper;
    private readonly IProtoObjectLogger _protoObjectLogger;
  }
}
