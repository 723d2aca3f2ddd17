/*
 * Gathers the pages of a chunked list response into one dictionary keyed by item id and decides
 * after each page whether to ask for more. Each page first goes through the
 * CorrectDataBasedOnDelta hook and is merged in if requested. It then either raises
 * NeedsToLoadTill with the oldest stamp, so the caller can fetch the next page, or raises
 * ChunksFinished with a copy of everything gathered and clears the store.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Common.Connection.Chunks;

using Core.Connection.Protobuf.Common;
using Core.Connection.Protobuf.Server.Auxiliary;
using Core.Framework.Extension.Application.Instrumentation.Log;
using Core.Framework.Extension.Collections;
using Core.Framework.Extension.Connection;
using Core.Framework.Extension.Extensions;

namespace Common.Connection.Implementation.Chunks
{
    public class ChunkyStrategy<TChunk, TStamp> : IChunkyStrategy<TChunk, TStamp> where TChunk : IId
    {
        /// <summary>
        /// Static in a generic class, so there is one logger per closed TChunk/TStamp pair.
        /// </summary>
        private static readonly ILogger _logger = LoggerFactory.GetClassLogger(nameof(ChunkyStrategy<TChunk, TStamp>));

        private readonly IStampAccessor<TChunk, TStamp> _timestampAccessor;
        /// <summary>
        /// Items are keyed by GetId(); a repeated id in a later page replaces the earlier item.
        /// </summary>
        private readonly Dictionary<long, TChunk> _collectionInternal = new Dictionary<long, TChunk>();

        private static readonly IComparer<TStamp> _stampComparer = Comparer<TStamp>.Default;

        public ChunkyStrategy(IStampAccessor<TChunk, TStamp> stampAccessor)
        {
            _timestampAccessor = stampAccessor;
        }

        public event Action<TStamp> NeedsToLoadTill;
        public event Action<Dictionary<long, TChunk>> ChunksFinished;

        public void HandleChunkResponse(IChunkyListResponse<TChunk> chunkListResponse, bool accumulateChunks = true)
        {
            var protoItems = chunkListResponse.GetItems();
            CorrectDataBasedOnDelta(protoItems);

            AccumulateIfNeeded(accumulateChunks, protoItems);
            if (chunkListResponse.HasMore)
            {
                // If the page's stamps are out of order, paging stops here and whatever has been
                // gathered is delivered as finished.
                if (!TryRequestIfThereIsMore(protoItems))
                {
                    RaiseCompletedAndClear();
                }
            }
            else
            {
                RaiseCompletedAndClear();
            }
        }

        public void Cleanup()
        {
            _collectionInternal.Clear();
        }

        private void RaiseCompletedAndClear()
        {
            // The subscriber gets a copy, so clearing the store afterwards does not empty the
            // dictionary it was given.
            var copy = new Dictionary<long, TChunk>(_collectionInternal);
            ChunksFinished.Raise(copy);
            _collectionInternal.Clear();
        }

        /// <returns>false, if the stamps of the chunk are out of order</returns>
        private bool TryRequestIfThereIsMore(IList<TChunk> protoItems)
        {
            // Last() and First() throw on an empty list, so a page flagged HasMore must hold at
            // least one item.
            TStamp earliestStamp = _timestampAccessor.GetStamp(protoItems.Last());

            TStamp latestStamp = _timestampAccessor.GetStamp(protoItems.First());
            _logger.Info("Received chunk of {0}: latest item: {1}, earliest item: {2}",
                typeof(TChunk), latestStamp, earliestStamp);

            // Example: a first-item stamp of 100 and a last-item stamp of 40 give Compare(40, 100)
            // < 0, so the page is valid and NeedsToLoadTill(40) is raised. Equal stamps also pass,
            // while first 40 and last 100 fail.
            var isCorrect = _stampComparer.Compare(earliestStamp, latestStamp) <= 0;
            if (!isCorrect)
            {
                _logger.Warn("Invalid chunk of {0}: latest item: {1}, earliest item: {2}",
                              typeof(TChunk), latestStamp, earliestStamp);

                return false;
            }

            NeedsToLoadTill.Raise(earliestStamp);
            return true;
        }

        private void AccumulateIfNeeded(bool accumulateChunks, IEnumerable<TChunk> protoItems)
        {
            // With accumulation off, the page still drives paging, but its items are not added to
            // what ChunksFinished reports.
            if (!accumulateChunks)
            {
                return;
            }

            foreach (TChunk protoItem in protoItems)
            {
                _collectionInternal[protoItem.GetId()] = protoItem;
            }
        }

        /// <summary>
        /// Empty by default; subclasses may adjust a page's items before they are stored or their
        /// stamps are read.
        /// </summary>
        protected virtual void CorrectDataBasedOnDelta(IList<TChunk> protoItems)
        {
        }
    }
}
