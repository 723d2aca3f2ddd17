// Stand-in for the outside Common.Domain assembly: build settings, log texts and trend bars.
using System;

namespace Common.Domain.Application.Configuration
{
    public interface IBuildConfiguration
    {
        bool ShowTestTools { get; }
    }
}

namespace Common.Domain.Application
{
    public static class CreateLogMessageService
    {
        public static string CreateDeserializeErrorMessage(byte[] data, int? payloadType, Type messageType)
        {
            return $"Cannot deserialize {data?.Length ?? 0} bytes as {messageType?.Name ?? "an unknown type"} " +
                   $"(payload type {payloadType?.ToString() ?? "unknown"}): {BitConverter.ToString(data ?? Array.Empty<byte>())}";
        }
    }
}

namespace Common.Domain.TrendBars
{
    public class TrendBar
    {
        public TrendBar(DateTime time, double open, double high, double low, double close, uint volume)
        {
            Time = time;
            Open = open;
            High = high;
            Low = low;
            Close = close;
            Volume = volume;
        }

        public DateTime Time { get; }
        public double Open { get; }
        public double High { get; }
        public double Low { get; }
        public double Close { get; }
        public uint Volume { get; }
    }

    public static class TrendBarFactory
    {
        public static TrendBar Create(DateTime time, double open, double high, double low, double close, uint volume)
        {
            return new TrendBar(time, open, high, low, close, volume);
        }
    }
}
