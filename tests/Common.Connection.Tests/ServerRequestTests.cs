/*
 * Checks how ServerRequest and SendRequestPromise complete. Each ServerRequest is given the shared
 * FinalInboundHandler, and Deliver feeds messages straight into that handler, so a reply reaches a
 * request only when its command id matches. Watch records the Complete and Success events in order
 * in _events, while Promise captures the promise's result in a StrongBox.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Common.Connection.Connection.Channel.Messages;
using Common.Connection.Connection.ServerRequests;
using Common.Connection.Handlers.Inbound;
using Common.Connection.Promises;
using Common.Connection.Translators;
using Common.Domain.Connection;
using Common.Domain.Connection.Promises;
using Core.Connection.Protobuf.Common;
using Core.Connection.Protobuf.Server.Common;
using Xunit;

namespace Common.Connection.Tests
{
    public class ServerRequestTests
    {
        private readonly FinalInboundHandler _final = new FinalInboundHandler();
        private readonly List<string> _events = new List<string>();

        [Fact]
        public void TheReplyWithTheRequestsCommandIdCompletesItOnceWithSuccessAfterComplete()
        {
            var request = Watch(new ServerRequest("5", _final, new ProtoErrorCodeTranslator()));
            var response = new ProtoServerTimeRes();

            // Command id 4 does not match, so nothing happens; the first reply with id 5 completes
            // the request, and neither the repeated reply nor the disconnect adds any events.
            Deliver(new ProtoServerTimeRes(), "4");
            Deliver(response, "5");
            Deliver(response, "5");
            Deliver(new DisconnectedMessage());

            // Complete is raised before Success.
            Assert.Equal(new[] { "Complete Ok", "Success" }, _events);
            Assert.Same(response, request.Result.Response);
            // Subscribing to Complete after completion throws InvalidOperationException, which
            // ServerFixture.Completion relies on.
            Assert.Throws<InvalidOperationException>(() => request.Complete += _ => { });
        }

        [Fact]
        public void AnErrorReplyCompletesWithTheTranslatedResultAndNoSuccess()
        {
            var request = Watch(new ServerRequest("1", _final, new ProtoErrorCodeTranslator()));
            var error = new ProtoErrorRes { ErrorCode = "TIMEOUT_ON_SERVER_REQ" };

            // ProtoErrorCodeTranslator maps this error code to the Timeout result, and an error
            // reply raises Complete but not Success.
            Deliver(error, "1");

            Assert.Equal(new[] { "Complete Timeout" }, _events);
            Assert.Same(error, request.Result.Response);
        }

        [Fact]
        public void ADisconnectCompletesAWaitingRequestWithConnectionError()
        {
            Watch(new ServerRequest("1", _final, new ProtoErrorCodeTranslator()));

            Deliver(new DisconnectedMessage());
            // After a disconnect, a late reply with the matching id does not complete the request
            // again.
            Deliver(new ProtoServerTimeRes(), "1");

            Assert.Equal(new[] { "Complete ConnectionError" }, _events);
        }

        [Fact]
        public void APromiseGivesTheServersErrorForAnErrorReply()
        {
            var request = new ServerRequest("3", _final, new ProtoErrorCodeTranslator());
            var result = Promise(request);
            var error = new ProtoErrorRes { ErrorCode = "CONFIRMATION_NEEDED", Description = "Confirm first" };

            Deliver(error, "3");

            Assert.False(result.Value.Succeed);
            Assert.Same(error, result.Value.Response);
            // ServerErrorTranslator copies the code and description from the ProtoErrorRes into
            // the promise's error.
            Assert.Equal(("CONFIRMATION_NEEDED", "Confirm first"), (result.Value.Error.Code, result.Value.Error.Description));
        }

        [Fact]
        public void APromiseGivesTheConnectionErrorFactorysErrorWhenTheTimeoutExpires()
        {
            var request = new TimedOutRequest();
            var result = Promise(request);

            request.Expire();

            Assert.False(result.Value.Succeed);
            // With an expired timeout, the promise takes its error from the factory lambda, whose
            // CIdConnectionError was built with true and reports TimeoutExpired.
            Assert.True(Assert.IsType<CIdConnectionError>(result.Value.Error).TimeoutExpired);
        }

        private StrongBox<PromiseResultWithResponse> Promise(IServerRequest request)
        {
            var result = new StrongBox<PromiseResultWithResponse>();
            var promise = new SendRequestPromise(request, new ServerErrorTranslator(), () => new CIdConnectionError(true));
            promise.Completed += r => result.Value = r;
            return result;
        }

        private ServerRequest Watch(ServerRequest request)
        {
            request.Complete += args => _events.Add("Complete " + args.OperationResult);
            request.Success += () => _events.Add("Success");
            return request;
        }

        private void Deliver(object response, string cmdId) => Deliver(new ReceivedResponseOrEventPipelineMessage(response, cmdId));

        /// <summary>
        /// The context argument is null because the final handler is called directly rather than
        /// through a pipeline.
        /// </summary>
        private void Deliver(Connection.Channel.IInboundPipelineMessage message) => _final.HandleInboundStream(null, message);

        /// <summary>
        /// Completes only when Expire is called, giving the promise a TimeoutExpired result without
        /// any pipeline; subscriptions to Success are ignored.
        /// </summary>
        private sealed class TimedOutRequest : IServerRequest
        {
            public event Action<OperationResultArgs> Complete;
            public event Action Success { add { } remove { } }

            public string ClientMessageId => null;

            public void Expire() => Complete?.Invoke(new OperationResultArgs(OperationResult.TimeoutExpired, null));
        }
    }
}
