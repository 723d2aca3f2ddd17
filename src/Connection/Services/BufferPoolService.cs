/*
 * Hands out byte buffers rented from the shared ArrayPool, each wrapped so that disposing it
 * returns the array to the pool. The pool may return an array longer than requested, so Length
 * keeps the requested size, and callers should use it rather than Bytes.Length.
 */
using System;
using System.Buffers;
using Core.Container.Attributes;
using Core.Framework.Extension.Application.Instrumentation.Log;

namespace Common.Connection.Connection.Services
{
	[Export(InstanceKind.Singleton, typeof(IBufferPoolService))]
	public class BufferPoolService : IBufferPoolService
	{
		private readonly ArrayPool<byte> _arrayPool = ArrayPool<byte>.Shared;

		private static readonly ILogger _logger = LoggerFactory.GetClassLogger(nameof(BufferPoolService));

		public IBuffer Rent(int length)
		{
			return new BufferFromPool(this, _arrayPool.Rent(length), length);
		}

		private class BufferFromPool : IBuffer
		{
			private readonly BufferPoolService _parent;

			private byte[] _bytes;

			public BufferFromPool(BufferPoolService parent, byte[] bytes, int length)
			{
				_parent = parent;
				_bytes = bytes;
				Length = length;
			}

			/// <summary>
			/// After Dispose this throws, so the wrapper never exposes an array the pool may
			/// already have given to another renter.
			/// </summary>
			public byte[] Bytes => _bytes ?? throw new ObjectDisposedException(nameof(BufferFromPool));

			public int Length { get; private set; }

			public void Dispose()
			{
				// A second Dispose only logs, so the same array is never returned to the pool
				// twice.
				if (_bytes == null)
				{
					_logger.DevError($"Double dispose is prohibited for {nameof(BufferFromPool)}");
					return;
				}

				_parent._arrayPool.Return(_bytes);
				_bytes = null;
				Length = 0;
			}
		}
	}
}
