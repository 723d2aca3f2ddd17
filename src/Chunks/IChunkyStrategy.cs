/*
 * Contract for a strategy that takes chunk list responses, asks for loading up to a stamp, and
 * reports finished chunks keyed by long.
 */
using System;
using System.Collections.Generic;
using Core.Framework.Extension.Connection;

namespace Common.Connection.Chunks
{
    public interface IChunkyStrategy<TChunk, TStamp>
    {
        event Action<TStamp> NeedsToLoadTill;
        event Action<Dictionary<long, TChunk>> ChunksFinished;

        void HandleChunkResponse(IChunkyListResponse<TChunk> chunkListResponse, bool accumulateChunks = true);

        void Cleanup();
    }
}
