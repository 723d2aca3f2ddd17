/*
 * Tests ChunkyStrategy on Deal items keyed by id and ordered by a long stamp: each test feeds
 * pages to HandleChunkResponse, records every stamp raised through NeedsToLoadTill and every
 * dictionary raised through ChunksFinished, then asserts on both records.
 */
using System.Collections.Generic;
using Common.Connection.Chunks;
using Common.Connection.Implementation.Chunks;
using Core.Connection.Protobuf.Server.Auxiliary;
using Core.Framework.Extension.Collections;
using Xunit;

namespace Common.Connection.Tests
{
    public class ChunkyStrategyTests
    {
        private readonly ChunkyStrategy<Deal, long> _strategy = new ChunkyStrategy<Deal, long>(new StampAccessor());
        private readonly List<long> _loadTill = new List<long>();
        private readonly List<Dictionary<long, Deal>> _finished = new List<Dictionary<long, Deal>>();

        /// <summary>
        /// xUnit makes a new instance for each test, so both lists start empty and the handlers are
        /// attached once per test.
        /// </summary>
        public ChunkyStrategyTests()
        {
            _strategy.NeedsToLoadTill += _loadTill.Add;
            _strategy.ChunksFinished += _finished.Add;
        }

        [Fact]
        public void PagesMergeByIdUntilTheLastPageRaisesACopy()
        {
            var replacement = new Deal(2, 20);

            _strategy.HandleChunkResponse(Page(true, new Deal(1, 30), new Deal(2, 20)));
            _strategy.HandleChunkResponse(Page(false, replacement, new Deal(3, 10)));
            _strategy.HandleChunkResponse(Page(false, new Deal(4, 5)));

            // Only the first page has more, so one request follows, carrying 20, its last and
            // lowest stamp. The second page ends that load with ids 1 to 3, and id 2 holds the
            // later object. The third page starts and ends a load of its own.
            Assert.Equal(new long[] { 20 }, _loadTill);
            Assert.Equal(2, _finished.Count);
            Assert.Equal(new long[] { 1, 2, 3 }, _finished[0].Keys);
            Assert.Same(replacement, _finished[0][2]);
            Assert.Equal(new long[] { 4 }, _finished[1].Keys);
        }

        [Fact]
        public void APageWithStampsOutOfOrderEndsTheLoadWithWhatWasCollected()
        {
            _strategy.HandleChunkResponse(Page(true, new Deal(1, 30), new Deal(2, 20)));
            _strategy.HandleChunkResponse(Page(true, new Deal(3, 5), new Deal(4, 15)), accumulateChunks: false);

            // Page two has more, but its stamps rise from 5 to 15, so no second request follows
            // and the only load ends with ids 1 and 2.
            Assert.Equal(new long[] { 20 }, _loadTill);
            Assert.Equal(new long[] { 1, 2 }, Assert.Single(_finished).Keys);
        }

        private static ChunkyListResponse<Deal> Page(bool hasMore, params Deal[] deals) => new ChunkyListResponse<Deal>(deals, hasMore);

        private sealed class Deal : IId
        {
            public Deal(long id, long stamp)
            {
                Id = id;
                Stamp = stamp;
            }

            public long Id { get; }
            public long Stamp { get; }

            public long GetId() => Id;
        }

        private sealed class StampAccessor : IStampAccessor<Deal, long>
        {
            public long GetStamp(Deal chunk) => chunk.Stamp;
        }
    }
}
