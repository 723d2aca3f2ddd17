/*
 * Tracks one sent command until the server answers it or the connection drops. The constructor
 * subscribes to the final inbound handler's response-or-event messages and disconnect messages. A
 * response whose CmdId equals ClientMessageId sets Result and raises Complete. If it is not an
 * error response, it also raises Success. After either response or disconnect, the request
 * unsubscribes, so each request finishes at most once.
 */
using System;
using Common.Connection.Connection.Channel.Messages;
using Common.Connection.Handlers.Inbound;
using Common.Domain.Connection;
using Core.Connection.Protobuf.Common;
using Core.Framework.Extension.Extensions;

namespace Common.Connection.Connection.ServerRequests
{
    public class ServerRequest : IServerRequest
    {
        private readonly IFinalInboundHandler _finalInboundHandler;
        private readonly IProtoErrorCodeTranslator _protoErrorCodeTranslator;

        public ServerRequest(string cmdId, IFinalInboundHandler finalInboundHandler,
            IProtoErrorCodeTranslator protoErrorCodeTranslator)
        {
            ClientMessageId = cmdId;
            _finalInboundHandler = finalInboundHandler;
            _protoErrorCodeTranslator = protoErrorCodeTranslator;

            _finalInboundHandler.On<ReceivedResponseOrEventPipelineMessage>().Received +=
                OnFinalInboundStreamHandlerMessageReceived;

            _finalInboundHandler.On<DisconnectedMessage>().Received += OnDisconnectedMessageReceived;
        }

        public OperationResultArgs Result { get; private set; }

        public event Action<OperationResultArgs> Complete
        {
            add
            {
                // Subscribing after Result is set throws, because the events have already fired
                // and a late subscriber would never be called.
                if (Result != null)
                    throw new InvalidOperationException("ServerRequest is already executed");

                _complete += value;
            }
            remove => _complete -= value;
        }

        public event Action Success
        {
            add
            {
                if (Result != null)
                    throw new InvalidOperationException("ServerRequest is already executed");

                _success += value;
            }
            remove => _success -= value;
        }

        public string ClientMessageId { get; }

        private event Action<OperationResultArgs> _complete;

        private event Action _success;

        private void OnDisconnectedMessageReceived(DisconnectedMessage disconnectedMessage)
        {
            // A disconnect ends every pending request, whatever its command id.
            Result = new OperationResultArgs(OperationResult.ConnectionError, null);
            _complete.Raise(Result);
            Dispose();
        }

        private void OnFinalInboundStreamHandlerMessageReceived(
            ReceivedResponseOrEventPipelineMessage responseOrEventMessage)
        {
            if (responseOrEventMessage.CmdId == ClientMessageId)
            {
                // Error responses still complete the request, with the code translated by
                // IProtoErrorCodeTranslator, but they do not raise Success.
                if (responseOrEventMessage.ResponseOrEvent is IErrorResponse errorResponse)
                {
                    Result = new OperationResultArgs(_protoErrorCodeTranslator.Translate(errorResponse.ErrorCode),
                        responseOrEventMessage.ResponseOrEvent);

                    _complete.Raise(Result);
                }
                else
                {
                    // Result is assigned before raising so subscribers can read it, and Complete
                    // fires before Success.
                    Result = new OperationResultArgs(OperationResult.Ok, responseOrEventMessage.ResponseOrEvent);
                    _complete.Raise(Result);
                    _success.Raise();
                }

                Dispose();
            }
        }

        /// <summary>
        /// Removes both subscriptions so the final handler no longer holds this request and later
        /// messages are ignored.
        /// </summary>
        private void Dispose()
        {
            _finalInboundHandler.On<ReceivedResponseOrEventPipelineMessage>().Received -=
                OnFinalInboundStreamHandlerMessageReceived;

            _finalInboundHandler.On<DisconnectedMessage>().Received -= OnDisconnectedMessageReceived;
        }
    }
}
