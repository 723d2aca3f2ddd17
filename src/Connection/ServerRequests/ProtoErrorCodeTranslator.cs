/*
 * Maps a server error code string to an operation result by parsing it case-insensitively as
 * ProtoCSErrorCode; only the timeout and confirmation codes get specific results.
 */
using Common.Domain.Connection;
using Core.Connection.Protobuf.Server.Common;
using Core.Container.Attributes;

namespace Common.Connection.Connection.ServerRequests
{
    [Export(InstanceKind.Instance, typeof(IProtoErrorCodeTranslator))]
    public sealed class ProtoErrorCodeTranslator : IProtoErrorCodeTranslator
    {
        public OperationResult Translate(string errorCode)
        {
            if (System.Enum.TryParse(errorCode, true, out ProtoCSErrorCode protoErrorCode))
                switch (protoErrorCode)
                {
                    case ProtoCSErrorCode.TIMEOUT_ON_SERVER_REQ:
                        return OperationResult.Timeout;
                    case ProtoCSErrorCode.CONFIRMATION_NEEDED:
                        return OperationResult.ConfirmationRequired;
                }

            // Unparsable strings and any other parsed code fall through to Error; for example,
            // "confirmation_needed" gives ConfirmationRequired, while "FOO" gives Error.
            return OperationResult.Error;
        }
    }
}
