/*
 * Makes a TrendBar from a ProtoRangebar and an int digits value.
 */
using Common.Domain.TrendBars;
using Core.Connection.Protobuf.Server.Common;

namespace Common.Connection.Translators
{
    public interface IProtoRangeBarTranslator
    {
        TrendBar Translate(ProtoRangebar protoRangebar, int digits);
    }
}
