/*
 * One step of the inbound chain, which receives its context for passing messages on.
 */
namespace Common.Connection.Connection.Pipelines
{
    public interface IInboundHandler
    {
        void HandleInboundStream(IInboundHandlerContext context, Channel.IInboundPipelineMessage message);
    }
}
