using System.IO;

using Common.Connection.Connection.Network;

using Core.Framework.Extension.Base128;

namespace Common.Connection.Implementation.Connection
{
    /// <summary>
    /// A frame is a varint length, then that many bytes. Those bytes start with a varint
    /// payload type.
    /// </summary>
    internal class ProtobufMessageNewFrameProtocolRecognizer : IIncomingMessageRecognizer
    {
        public bool TryReadMessage(MemoryStream stream, int start, int end, out int messageLength)
        {
            messageLength = 0;
            int available = end - start;
          
            stream.Seek(start, SeekOrigin.Begin);
            // An incomplete varint means more bytes are needed, so the method returns false
            // without throwing.
            if (!stream.TryReadVarInt(out int bodyLength))
            {
                return false;
            }

            if (bodyLength < 0)
            {
                throw new InvalidDataException($"Invalid message length: {bodyLength}");
            }
           
            int lengthPrefixSize = (int)(stream.Position - start);

            // The payload type varint must be fully present before the frame is accepted, though
            // its value is not used.
            if (!stream.TryReadVarInt(out int payloadType))
            {
                return false;
            }

            if (bodyLength > available - lengthPrefixSize)
            {
                return false;
            }

            // The full frame is the length varint plus the counted bytes. For example, a 1-byte
            // varint of 10 gives a frame of 11 bytes.
            messageLength = lengthPrefixSize + bodyLength;
            return true;
        }
    }
}
