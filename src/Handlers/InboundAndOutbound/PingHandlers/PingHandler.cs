/*
 * A pipeline handler that times a ping round trip. An outbound IPingRequest is replaced by a
 * ProtoProxyPingReq and starts a stopwatch. When a ProtoProxyPingRes comes back inbound, the
 * elapsed time goes to the response factory, and each response it builds is sent inbound ahead of
 * the original message. The stopwatch field is the only state: non-null means a ping is
 * outstanding, and a disconnect clears it.
 */
using System;
using Common.Connection.Connection;
using Common.Connection.Connection.Channel;
using Common.Connection.Connection.Channel.Messages;
using Common.Connection.Connection.Pipelines;
using Common.Connection.Connection.Requests;
using Core.Connection.Protobuf.Server.Common;
using Core.Framework.Extension.Time;

namespace Common.Connection.Handlers.InboundAndOutbound.PingHandlers
{
	public class PingHandler : IInboundHandler, IOutboundHandler, IDisposable
	{
		private readonly IPingResponseFactory _pingResponseFactory;
		private readonly IStopwatchFactory _stopwatchFactory;
		private IStopwatch _pingStopwatch;
		
		public PingHandler(IStopwatchFactory stopwatchFactory, IPingResponseFactory pingResponseFactory)
		{
			_stopwatchFactory = stopwatchFactory;
			_pingResponseFactory = pingResponseFactory;
		}

		public void HandleInboundStream(IInboundHandlerContext context, IInboundPipelineMessage message)
		{
			if (message is DisconnectedMessage)
			{
				_pingStopwatch = null;
			}
			else if ((message as ReceivedResponseOrEventPipelineMessage)?.ResponseOrEvent is ProtoProxyPingRes && !(_pingStopwatch is null))
			{
				_pingStopwatch.Stop();
				var responseTime = _pingStopwatch.Elapsed;
				var responses = _pingResponseFactory.CreateResponse(responseTime);
				_pingStopwatch = null;

				foreach (var response in responses)
				{
					context.SendInboundStream(new ReceivedResponseOrEventPipelineMessage(response, null));
				}
			}
			context.SendInboundStream(message);
		}

		public void HandleOutboundStream(IOutboundHandlerContext context, IOutboundPipelineMessage message)
		{
			if (message is SendRequestMessage { ProtoRequest: IPingRequest })
			{
				// A second ping before the first is answered or a disconnect occurs throws, rather
				// than restarting the timer.
				if (!(_pingStopwatch is null))
					throw new InvalidOperationException("Only one ping request per time is allowed");
				_pingStopwatch = _stopwatchFactory.Create();
				_pingStopwatch.Start();
				context.SendOutboundStream(new SendRequestMessage(new ProtoProxyPingReq(), null));
				return;
			}

			context.SendOutboundStream(message);
		}

		public void Dispose()
		{
		}
	}
}
