/*
 * Maps server error responses to plain Error objects that keep the error code and description.
 * When there is no specific error, the base uses an Error built from an empty string.
 */
using Common.Connection.Connection;
using Common.Connection.Connection.CId.Translators;
using Common.Domain.Connection;

using Core.Connection.Protobuf.Common;
using Core.Container.Attributes;

namespace Common.Connection.Translators
{
    [Export(typeof(IServerErrorTranslator))]
    public class ServerErrorTranslator : ErrorTranslatorBase<Error>, IServerErrorTranslator, IResponseErrorTranslator
    {
        protected override Error CreateDefaultError()
        {
            return new Error(string.Empty);
        }

        protected override Error Translate(IErrorResponse errorResponse)
        {
            return new Error(errorResponse.ErrorCode, errorResponse.Description);
        }
    }
}
