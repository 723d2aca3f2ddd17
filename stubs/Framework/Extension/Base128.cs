// Stand-in for the outside Core.Framework.Extension assembly: base-128 varints, low seven bits first.
using System.Collections.Generic;
using System.IO;

namespace Core.Framework.Extension.Base128
{
    public static class Base128Helper
    {
        public static byte[] GetVariantBytes(int value)
        {
            var bytes = new List<byte>();
            var rest = (uint)value;
            while (rest >= 0x80)
            {
                bytes.Add((byte)(rest | 0x80));
                rest >>= 7;
            }

            bytes.Add((byte)rest);
            return bytes.ToArray();
        }

        /// <summary>
        /// Reads one varint at the stream's position; false when the stream ends inside it.
        /// </summary>
        public static bool TryReadVarInt(this Stream stream, out int value)
        {
            value = 0;
            for (var shift = 0; shift < 35; shift += 7)
            {
                var next = stream.ReadByte();
                if (next < 0)
                    return false;

                value |= (next & 0x7F) << shift;
                if ((next & 0x80) == 0)
                    return true;
            }

            throw new InvalidDataException("Varint is longer than five bytes");
        }
    }
}
