// Stand-in for the outside Core.Framework.Extension assembly: cancellation that never throws.
using System;
using System.Threading;

namespace Core.Framework.Extension.Exceptions
{
    public static class CancellationTokenSourceExtensions
    {
        /// <summary>
        /// Cancels and disposes; a source that was already disposed is left as it is.
        /// </summary>
        public static void CancelAndDispose(this CancellationTokenSource source)
        {
            try
            {
                source.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }

            source.Dispose();
        }
    }
}
