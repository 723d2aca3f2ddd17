/*
 * Maps a server error code string to an OperationResult.
 */
using Common.Domain.Connection;

namespace Common.Connection.Connection.ServerRequests
{
    public interface IProtoErrorCodeTranslator
    {
        OperationResult Translate(string errorCode);
    }
}
