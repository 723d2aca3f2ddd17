using Common.Connection.Connection.Pipelines;

namespace Common.Connection.Handlers.InboundAndOutbound.ReadLoop
{
	/// <summary>
	/// Keeps the channel reading: one read on connect, another after each chunk is handled.
	/// </summary>
	public interface IReadLoopInboundHandler : IInboundHandler
	{
	}
}
