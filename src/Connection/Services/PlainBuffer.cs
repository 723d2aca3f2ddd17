/*
 * Wraps a byte array as a buffer that becomes unusable after Dispose. Dispose drops the reference,
 * after which Bytes and Length throw ObjectDisposedException.
 */
using System;
using Core.Framework.Extension.Application.Instrumentation.Log;

namespace Common.Connection.Connection.Services
{
    public class PlainBuffer : IBuffer, IDisposable
    {
        private static readonly ILogger _logger = LoggerFactory.GetClassLogger("PlainBuffer");
        private byte[] _bytes;

        public PlainBuffer(byte[] bytes)
        {
            // The array is stored as given, not copied; a null array makes the buffer behave as
            // already disposed.
            _bytes = bytes;
        }

        public byte[] Bytes
        {
            get
            {
                if (_bytes == null)
                    throw new ObjectDisposedException("PlainBuffer");

                return _bytes;
            }
        }

        public int Length => Bytes.Length;

        public void Dispose()
        {
            // A second Dispose logs a developer error and returns instead of throwing.
            if (_bytes == null)
            {
                _logger.DevError("Double dispose is prohibited for PlainBuffer");
                return;
            }

            _bytes = null;
        }
    }
}
