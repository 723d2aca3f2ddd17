/*
 * Rents a pooled buffer of the asked length; disposing the buffer releases it.
 */
namespace Common.Connection.Connection.Services
{
    public interface IBufferPoolService
    {
        IBuffer Rent(int length);
    }
}
