/*
 * Outbound pipeline message naming the host and port to query.
 */
using Common.Connection.Connection.Channel;
using Common.Connection.Connection.Services;

namespace Common.Connection.Handlers.Outbound
{
  public record AdvancedLatencyRequestMessage(string Host, int Port) : IOutboundPipelineMessage
  { }
}
