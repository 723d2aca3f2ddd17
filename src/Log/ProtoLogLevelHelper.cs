/*
 * Holds a fixed set of fourteen protobuf message types: ping, server time, heartbeat, market
 * sentiment, spot and depth events, plus several deal and account-name requests and responses. The
 * sequence is a plain array exposed as IEnumerable, so a Contains check walks it linearly; how the
 * set is used is decided by its callers.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Core.Connection.Protobuf.Common;
using Core.Connection.Protobuf.CId.Messages;
using Core.Connection.Protobuf.Server.Common;

namespace Common.Connection.Log
{
    public static class ProtoLogLevelHelper
    {
        public static readonly IEnumerable<Type> TraceLoggedProtoTypes = new[]
        {
            typeof(ProtoProxyPingReq),
            typeof(ProtoPingReq),
            typeof(ProtoServerTimeReq),
            typeof(ProtoCHMarketSentimentEvent),
            typeof(ProtoSpotEvent),
            typeof(ProtoDepthEvent),
            typeof(ProtoProxyPingRes),
            typeof(ProtoHeartbeatEvent),
            typeof(ProtoServerTimeRes),
            typeof(ProtoTraderGetDealReq),
            typeof(ProtoTraderGetDealRes),
            typeof(ProtoDealOffsetListReq),
            typeof(ProtoDealOffsetListRes),
            typeof(ProtoCIDSetCtidTraderAccountNameReq),
        };
    }
}
