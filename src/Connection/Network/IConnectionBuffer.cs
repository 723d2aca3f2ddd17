/*
 * Accumulates received bytes, appended from pooled buffers or arrays, and hands back the extracted
 * messages as byte arrays.
 */
using System.Collections.Generic;
using Common.Connection.Connection.Services;

namespace Common.Connection.Connection.Network
{
    public interface IConnectionBuffer
    {
        IEnumerable<byte[]> ExtractMessages();

        void Append(IBuffer buffer);

        void Append(byte[] data);

        void Reset();
    }
}
