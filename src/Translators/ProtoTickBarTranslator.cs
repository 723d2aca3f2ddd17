/*
 * Turns server tick bars into TrendBars. Open, high and close are sent as deltas from Low and are
 * rebuilt by adding them to Low before conversion. The timestamp is an offset in milliseconds from
 * the caller's timeOffset, and a missing volume falls back to defaultVolume.
 */
namespace Common.Connection.Translators
{
    using System;

    using Core.Connection.Protobuf.Server.Common;

    using Core.Container.Attributes;

    using Common.Domain.TrendBars;

    using Core.Framework.Extension.Application.Instrumentation.Log;

    using Core.Connection.Protobuf.Common.Extensions;
    
    [Export(typeof(IProtoTickBarTranslator))]
    public sealed class ProtoTickBarTranslator : IProtoTickBarTranslator
    {
        private static readonly ILogger _logger = LoggerFactory.GetClassLogger(nameof(ProtoTickBarTranslator));

        /// <summary>
        /// The close defaults to Low + DeltaClose; the other overload lets callers supply a close
        /// price directly.
        /// </summary>
        public TrendBar Translate(ProtoTickbar protoTickbar, int digits, uint defaultVolume, DateTime timeOffset)
        {
            return Translate(protoTickbar, digits, defaultVolume, timeOffset, (protoTickbar.Low + protoTickbar.DeltaClose));
        }

        /// <summary>
        /// Example: Low 112340 with DeltaOpen 10 gives an open quote of 112350, which is then
        /// converted and rounded to digits places.
        /// </summary>
        public TrendBar Translate(ProtoTickbar protoTickbar, int digits, uint defaultVolume, DateTime timeOffset, ulong closePrice)
        {
            try
            {
                uint volume = protoTickbar.ShouldSerializeVolume() ? protoTickbar.Volume : defaultVolume;
                DateTime timestamp = timeOffset.AddMilliseconds(protoTickbar.CreateTimestamp);
                double low = Math.Round(protoTickbar.Low.ToDoubleFromServerQuote(), digits);
                double open = Math.Round((protoTickbar.Low + protoTickbar.DeltaOpen).ToDoubleFromServerQuote(), digits);
                double high = Math.Round((protoTickbar.Low + protoTickbar.DeltaHigh).ToDoubleFromServerQuote(), digits);
                double close = Math.Round(closePrice.ToDoubleFromServerQuote(), digits);

                return TrendBarFactory.Create(timestamp, open, high, low, close, volume);
            }catch(OverflowException exp)
            {
                _logger.Error(exp,
                    $"CTXM-11613 protoTickbar.Low:{protoTickbar.Low}, protoTickbar.DeltaOpen:{protoTickbar.DeltaOpen}, protoTickbar.DeltaHigh:{protoTickbar.DeltaHigh}, digits:{digits}, defaultVolume:{defaultVolume}, closePrice:{closePrice}, timeOffset:{timeOffset}");
                throw;
            }
            
        }
    }
}
