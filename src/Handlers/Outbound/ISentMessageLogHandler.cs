/*
 * Adds nothing to IOutboundHandler; it only names a separate handler type.
 */
using Common.Connection.Connection.Pipelines;

namespace Common.Connection.Handlers.Outbound
{
  public interface ISentMessageLogHandler : IOutboundHandler
  {
  }
}
