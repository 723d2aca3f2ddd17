/*
 * Adds no members to IInboundHandler; it only names a distinct handler type.
 */
using Common.Connection.Connection.Pipelines;

namespace Common.Connection.Handlers.Inbound
{
  public interface IBytesToProtoOrProtoMessageHandler : IInboundHandler
  {
  }
}
