using System;

namespace Common.Connection.Connection.Services
{
    /// <summary>
    /// Bytes whose first Length are in use. Dispose releases them.
    /// </summary>
    public interface IBuffer : IDisposable
    {
        byte[] Bytes { get; }

        int Length { get; }
    }
}
