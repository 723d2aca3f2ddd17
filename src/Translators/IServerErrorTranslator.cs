using Common.Connection.Connection;

namespace Common.Connection.Translators
{
    /// <summary>
    /// Gives the server's error code and description of an error reply.
    /// </summary>
    public interface IServerErrorTranslator : IResponseErrorTranslator
    {
    }
}
