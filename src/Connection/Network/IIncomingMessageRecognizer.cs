using System.IO;

namespace Common.Connection.Connection.Network
{
    public interface IIncomingMessageRecognizer
    {
        /// <summary>
        /// True when a whole message starts at start; messageLength is then its length in bytes.
        /// </summary>
        bool TryReadMessage(MemoryStream stream, int start, int end, out int messageLength);
    }
}
