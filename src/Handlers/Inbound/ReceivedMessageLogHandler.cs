/*
 * Logs each decoded response or event and passes it on unchanged. Types listed in
 * TraceLoggedProtoTypes are logged at trace level and all others at info level. Both entries carry
 * the command id, which is null for events, and the text comes from the proto object logger.
 * Messages of other kinds are not routed to Transform here.
 */
using System.Linq;

using Common.Connection.Connection.Channel;
using Common.Connection.Connection.Channel.Messages;
using Common.Connection.Connection.Pipelines;
using Common.Connection.Log;

using Core.Framework.Extension.Application.Instrumentation.Log;

namespace Common.Connection.Handlers.Inbound
{
  public class ReceivedMessageLogHandler : InboundTransformer<ReceivedResponseOrEventPipelineMessage>
  {
    public ReceivedMessageLogHandler(LoggerFactory loggerFactory, IProtoObjectLogger protoObjectLogger)
    {
      _protoObjectLogger = protoObjectLogger;
      _logger = loggerFactory.GetLogger<ReceivedMessageLogHandler>();
    }

    protected override System.Collections.Generic.IEnumerable<IInboundPipelineMessage> Transform(ReceivedResponseOrEventPipelineMessage message)
    {
      var responseOrEvent = message.ResponseOrEvent;
      // The choice uses the runtime type of the payload, not of the pipeline message.
      if(ProtoLogLevelHelper.TraceLoggedProtoTypes.Contains(responseOrEvent.GetType()))
        _logger.Trace("Received#{0}: {1}", message.CmdId, _protoObjectLogger.GetLogMessageFor(responseOrEvent));
      else
        _logger.Info("Received#{0}: {1}", message.CmdId, _protoObjectLogger.GetLogMessageFor(responseOrEvent));
      // The same instance is the only output, so the pipeline keeps exactly one message per input.
      yield return message;
    }

    private readonly ILogger _logger;
    private readonly IProtoObjectLogger _protoObjectLogger;
  }
}
