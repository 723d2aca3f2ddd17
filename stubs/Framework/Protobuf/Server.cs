// Stand-in for the outside Core.Connection.Protobuf assembly: the server, proxy, hub and client id
// messages the library names, as protobuf-net contracts with their payload types and map modules.
using System.Collections.Generic;
using Core.Connection.Protobuf.Common;
using Core.Framework.Extension.Connection;
using ProtoBuf;

namespace Core.Connection.Protobuf.Server.Common
{
    public enum ProtoCSErrorCode
    {
        TIMEOUT_ON_SERVER_REQ = 1,
        CONFIRMATION_NEEDED = 2,
        SERVER_IS_UNDER_MAINTENANCE = 3
    }

    public enum ProtoResultCode
    {
        RET_DIRECT_ACCESS_REJECTED = 1,
        RET_AUTHENTICATION_FAILURE = 2,
        RET_TOKEN_EXPIRED = 3,
        RET_TOKEN_INVALID = 4,
        RET_TOKEN_CLIENT_ATTRIBUTES_VALIDATION_FAILED = 5,
        RET_AUTHENTICATION_STATE_WRONG = 6
    }

    public interface IProtoTraderAuthErrorResponse
    {
        ProtoResultCode ErrorCode { get; }
    }

    [ProtoContract]
    public class ProtoTraderAuthTokenErrorRes : IHasPayloadType, IProtoTraderAuthErrorResponse
    {
        [ProtoMember(1)]
        public ProtoResultCode ErrorCode { get; set; }

        public uint PayloadType => 60;
    }

    [ProtoContract] public class ProtoPingReq : IHasPayloadType { public uint PayloadType => 52; }

    [ProtoContract] public class ProtoProxyPingReq : IHasPayloadType { public uint PayloadType => 53; }

    [ProtoContract] public class ProtoProxyPingRes : IHasPayloadType { public uint PayloadType => 54; }

    [ProtoContract] public class ProtoServerTimeReq : IHasPayloadType { public uint PayloadType => 55; }

    [ProtoContract]
    public class ProtoServerTimeRes : IHasPayloadType, ILoggableProtoObject
    {
        [ProtoMember(1)]
        public long ServerTimestamp { get; set; }

        public uint PayloadType => 56;

        public void Log(IProtoLogBuilder builder) => builder.TimestampProperty(ServerTimestamp, nameof(ServerTimestamp));
    }

    [ProtoContract] public class ProtoSpotEvent : IHasPayloadType { public uint PayloadType => 57; }

    [ProtoContract] public class ProtoDepthEvent : IHasPayloadType { public uint PayloadType => 58; }

    [ProtoContract] public class ProtoGetAuthTokenReq : IHasPayloadType { public uint PayloadType => 59; }

    [ProtoContract] public class ProtoTraderGetDealReq : IHasPayloadType { public uint PayloadType => 61; }

    [ProtoContract] public class ProtoTraderGetDealRes : IHasPayloadType { public uint PayloadType => 62; }

    [ProtoContract] public class ProtoDealOffsetListReq : IHasPayloadType { public uint PayloadType => 63; }

    [ProtoContract] public class ProtoDealOffsetListRes : IHasPayloadType { public uint PayloadType => 64; }

    [ProtoContract] public class ProtoCHCtidTraderAccountListReq : IHasPayloadType { public uint PayloadType => 65; }

    [ProtoContract] public class ProtoCHMarketSentimentEvent : IHasPayloadType { public uint PayloadType => 66; }

    /// <summary>
    /// A tick bar: Low is an absolute quote, the deltas are offsets from it.
    /// </summary>
    [ProtoContract]
    public class ProtoTickbar
    {
        private uint? _volume;

        [ProtoMember(1)] public ulong Low { get; set; }
        [ProtoMember(2)] public ulong DeltaOpen { get; set; }
        [ProtoMember(3)] public ulong DeltaHigh { get; set; }
        [ProtoMember(4)] public ulong DeltaClose { get; set; }
        [ProtoMember(5)] public uint Volume { get => _volume ?? 0; set => _volume = value; }
        [ProtoMember(6)] public long CreateTimestamp { get; set; }

        public bool ShouldSerializeVolume() => _volume.HasValue;
    }

    [ProtoContract]
    public class ProtoRangebar
    {
        private ulong? _close;

        [ProtoMember(1)] public ulong OpenPrice { get; set; }
        [ProtoMember(2)] public ulong High { get; set; }
        [ProtoMember(3)] public ulong Low { get; set; }
        [ProtoMember(4)] public ulong Close { get => _close ?? 0; set => _close = value; }
        [ProtoMember(5)] public ulong OpenTime { get; set; }

        public bool ShouldSerializeClose() => _close.HasValue;
    }

    public sealed class CSMessagesMapModule : ProtobufTypesMapModule
    {
        public CSMessagesMapModule() : base(typeof(ProtoPingReq), typeof(ProtoServerTimeReq), typeof(ProtoServerTimeRes),
            typeof(ProtoSpotEvent), typeof(ProtoDepthEvent), typeof(ProtoGetAuthTokenReq), typeof(ProtoTraderAuthTokenErrorRes)) { }
    }

    public sealed class UPMessagesMapModule : ProtobufTypesMapModule
    {
        public UPMessagesMapModule() : base(typeof(ProtoProxyPingReq), typeof(ProtoProxyPingRes)) { }
    }

    public sealed class HubCloudMessagesMapModule : ProtobufTypesMapModule
    {
        public HubCloudMessagesMapModule() : base(typeof(ProtoCHCtidTraderAccountListReq), typeof(ProtoCHMarketSentimentEvent)) { }
    }
}

namespace Core.Connection.Protobuf.CId.Messages
{
    [ProtoContract] public class ProtoCIDGetGuiSettingsReq : IHasPayloadType { public uint PayloadType => 67; }

    [ProtoContract] public class ProtoCIDGuiSettingsVersionReq : IHasPayloadType { public uint PayloadType => 68; }

    [ProtoContract] public class ProtoCIDSetCtidTraderAccountNameReq : IHasPayloadType { public uint PayloadType => 69; }

    public sealed class CIDMessagesMapModule : ProtobufTypesMapModule
    {
        public CIDMessagesMapModule() : base(typeof(ProtoCIDGetGuiSettingsReq), typeof(ProtoCIDGuiSettingsVersionReq),
            typeof(ProtoCIDSetCtidTraderAccountNameReq)) { }
    }
}

namespace Core.Connection.Protobuf.JavaMirror.Messages
{
    using Core.Connection.Protobuf.Server.Common;

    public sealed class JMMessagesMapModule : ProtobufTypesMapModule
    {
        public JMMessagesMapModule() : base(typeof(ProtoTraderGetDealReq), typeof(ProtoTraderGetDealRes),
            typeof(ProtoDealOffsetListReq), typeof(ProtoDealOffsetListRes)) { }
    }
}

namespace Core.Connection.Protobuf.Server.Auxiliary
{
    /// <summary>
    /// One page of a list response.
    /// </summary>
    public class ChunkyListResponse<T> : IChunkyListResponse<T>
    {
        private readonly IList<T> _items;

        public ChunkyListResponse(IList<T> items, bool hasMore)
        {
            _items = items;
            HasMore = hasMore;
        }

        public bool HasMore { get; }

        public IList<T> GetItems() => _items;
    }
}
