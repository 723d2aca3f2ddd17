/*
 * Entry points to both chains. The network channel set here ends the outbound chain and feeds the
 * inbound one.
 */
namespace Common.Connection.Connection.Pipelines
{
    public interface IPipeline
    {
        void SetNetworkChannel(Channel.INetworkChannel networkChannel);

        void SendOutboundStream(Channel.IOutboundPipelineMessage message);

        void SendInboundStream(Channel.IInboundPipelineMessage message);
    }
}
