/*
 * Keeps the socket read loop going by asking the outbound side for another read after connecting,
 * after each received chunk and after a non-fatal read error.
 */
using Common.Connection.Connection.Channel;
using Common.Connection.Connection.Channel.Messages;
using Common.Connection.Connection.Pipelines;
using Core.Container.Attributes;

namespace Common.Connection.Handlers.InboundAndOutbound.ReadLoop
{
	[Export(InstanceKind.Transient, typeof(IReadLoopInboundHandler))]
	public class ReadLoopInboundHandler : IReadLoopInboundHandler
	{
		/// <summary>
		/// One StartReadMessage instance is reused for every read request.
		/// </summary>
		private readonly StartReadMessage _startReadMessage;

		public ReadLoopInboundHandler()
		{
			_startReadMessage = new StartReadMessage();
		}

		public void HandleInboundStream(IInboundHandlerContext context, IInboundPipelineMessage message)
		{
			// Raw bytes are not forwarded inbound here; every other message is, and before any
			// read request is issued.
			if (!(message is ReceivedBytesMessage))
			{
				context.SendInboundStream(message);
			}

			switch (message)
			{
				case ConnectedMessage _:
					context.SendOutboundStream(_startReadMessage);
					break;
				case ReceivedBytesMessage receivedBytesMessage:
					// The received bytes are reported as handled before the next read is
					// requested.
					context.SendOutboundStream(new ReceivedBytesHandledMessage(receivedBytesMessage));
					context.SendOutboundStream(_startReadMessage);
					break;
				case NonFatalReadExceptionMessage _:
					context.SendOutboundStream(_startReadMessage);
					break;
			}
		}
	}
}
