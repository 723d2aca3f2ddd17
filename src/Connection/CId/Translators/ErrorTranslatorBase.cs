using Common.Domain.Connection;
using Core.Connection.Protobuf.Common;

namespace Common.Connection.Connection.CId.Translators
{
    /// <summary>
    /// A response that carries a server error is translated from it; any other result gets the
    /// default error.
    /// </summary>
    public abstract class ErrorTranslatorBase<TError>
    {
        public TError Translate(OperationResultArgs operationResultArgs)
        {
            return operationResultArgs.Response is IErrorResponse errorResponse
                ? Translate(errorResponse)
                : CreateDefaultError();
        }

        protected abstract TError CreateDefaultError();

        protected abstract TError Translate(IErrorResponse errorResponse);
    }
}
