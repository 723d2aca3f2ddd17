/*
 * Turns a server range bar into a TrendBar. Each price is converted from its server quote and
 * rounded to the symbol's digits, and the bar's open time, given in Unix milliseconds, becomes the
 * timestamp. The volume is always 1.
 */
namespace Common.Connection.Translators
{
    using System;

    using Core.Connection.Protobuf.Server.Common;

    using Core.Container.Attributes;

    using Common.Domain.TrendBars;

    using Core.Connection.Protobuf.Common.Extensions;
    
	using Core.Framework.Extension.Time;

    [Export(typeof(IProtoRangeBarTranslator))]
    public class ProtoRangeBarTranslator : IProtoRangeBarTranslator
    {
        public TrendBar Translate(ProtoRangebar protoRangebar, int digits)
        {
            // A bar with no close set uses its open price as the close, giving a flat close.
            ulong closePrice = protoRangebar.ShouldSerializeClose() ? protoRangebar.Close : protoRangebar.OpenPrice;
            DateTime timestamp = UnixTimeFormatHelper.GetDateTimeFromMilliseconds(protoRangebar.OpenTime);

            double open = Math.Round(protoRangebar.OpenPrice.ToDoubleFromServerQuote(), digits);
            double high = Math.Round(protoRangebar.High.ToDoubleFromServerQuote(), digits);
            double low = Math.Round(protoRangebar.Low.ToDoubleFromServerQuote(), digits);
            double close = Math.Round(closePrice.ToDoubleFromServerQuote(), digits);
            
            return TrendBarFactory.Create(timestamp, open, high, low, close, 1);
        }
    }
}
