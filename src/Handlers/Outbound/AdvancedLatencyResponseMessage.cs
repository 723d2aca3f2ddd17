/*
 * Inbound pipeline message that carries a response body as one string.
 */
using Common.Connection.Connection.Channel;

namespace Common.Connection.Handlers.Outbound
{
  public record AdvancedLatencyResponseMessage(string ResponseBody) : IInboundPipelineMessage
  { }
}
