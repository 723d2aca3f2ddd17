/*
 * Adapts a server request's completion event into a promise result. It must be created on the main
 * thread, subscribes to the request's Complete event, and resolves once.
 */
using Common.Connection.Connection;
using System;
using System.Threading;

using Common.Domain.Connection;
using Common.Domain.Connection.Promises;
using Common.Domain.Promises;

using Core.Framework.Extension.Threading.Asserts;

namespace Common.Connection.Promises
{
    public class SendRequestPromise : Promise<PromiseResultWithResponse>
    {
        private readonly Func<ConnectionError> _connectionErrorFactory;
        private readonly IResponseErrorTranslator _errorTranslator;
        private readonly IServerRequest _request;

        public SendRequestPromise(IServerRequest request, IResponseErrorTranslator errorTranslator, Func<ConnectionError> connectionErrorFactory,
            CancellationToken? cancellationToken = null) : base(cancellationToken)
        {
            ThreadAssert.IsMain();

            _request = request;
            _errorTranslator = errorTranslator;
            _connectionErrorFactory = connectionErrorFactory;
            _request.Complete += OnRequestComplete;
        }

        /// <summary>
        /// Unsubscribing first ensures a repeated Complete event cannot raise the promise a second
        /// time.
        /// </summary>
        private void OnRequestComplete(OperationResultArgs operationResultArgs)
        {
            _request.Complete -= OnRequestComplete;

            // A timeout uses the injected factory, for example a CIdConnectionError; every other
            // outcome, including success, goes through the translator.
            Error error = operationResultArgs.OperationResult == OperationResult.TimeoutExpired
                ? _connectionErrorFactory()
                : _errorTranslator.Translate(operationResultArgs);

            RaiseCompleted(new PromiseResultWithResponse(operationResultArgs.Succeed, operationResultArgs.Response, error));
        }
    }
}
