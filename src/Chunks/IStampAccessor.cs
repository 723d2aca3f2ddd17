/*
 * Reads a stamp of type TStamp from a chunk of type TChunk.
 */
namespace Common.Connection.Chunks
{
    public interface IStampAccessor<in TChunk, out TStamp>
    {
        TStamp GetStamp(TChunk chunk);
    }
}
