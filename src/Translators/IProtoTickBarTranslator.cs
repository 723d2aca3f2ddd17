/*
 * Makes a TrendBar from a ProtoTickbar, digits, a default volume and a DateTime offset; the second
 * overload also takes a ulong closePrice.
 */
using System;
using Common.Domain.TrendBars;
using Core.Connection.Protobuf.Server.Common;

namespace Common.Connection.Translators
{
    public interface IProtoTickBarTranslator
    {
        TrendBar Translate(ProtoTickbar protoTickbar, int digits, uint defaultVolume, DateTime timeOffset);

        TrendBar Translate(ProtoTickbar protoTickbar, int digits, uint defaultVolume, DateTime timeOffset, ulong closePrice);
    }
}
