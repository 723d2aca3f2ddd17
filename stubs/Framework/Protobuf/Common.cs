// Stand-in for the outside Core.Connection.Protobuf assembly: the protocol's wrapper, shared
// contracts, log builder contract and serializer, as protobuf-net contracts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ProtoBuf;
using ProtoBuf.Meta;

namespace Core.Connection.Protobuf.Common
{
    public interface IHasPayloadType
    {
        uint PayloadType { get; }
    }

    public interface IErrorResponse
    {
        string ErrorCode { get; }

        string Description { get; }
    }

    public interface IProtobufTypesMapModule
    {
        Type TryGetProtoTypeFor(uint payloadType);
    }

    /// <summary>
    /// Maps each payload type to the contract that declares it.
    /// </summary>
    public abstract class ProtobufTypesMapModule : IProtobufTypesMapModule
    {
        private readonly Dictionary<uint, Type> _types;

        protected ProtobufTypesMapModule(params Type[] types)
        {
            _types = types.ToDictionary(type => ((IHasPayloadType)Activator.CreateInstance(type)).PayloadType);
        }

        public Type TryGetProtoTypeFor(uint payloadType)
        {
            return _types.TryGetValue(payloadType, out var type) ? type : null;
        }
    }

    /// <summary>
    /// The envelope of every frame. Its PayloadType names the contract in Payload, while the
    /// explicit IHasPayloadType gives the envelope's own type, which leads each frame.
    /// </summary>
    [ProtoContract]
    public class ProtoMessage : IHasPayloadType
    {
        public const uint OwnPayloadType = 5;

        [ProtoMember(1)]
        public uint PayloadType { get; set; }

        [ProtoMember(2)]
        public byte[] Payload { get; set; }

        [ProtoMember(3)]
        public string ClientMsgId { get; set; }

        uint IHasPayloadType.PayloadType => OwnPayloadType;

        public bool ShouldSerializePayload() => Payload != null;
    }

    /// <summary>
    /// The server's answer to a request it could not serve.
    /// </summary>
    [ProtoContract]
    public class ProtoErrorRes : IHasPayloadType, IErrorResponse
    {
        [ProtoMember(1)]
        public string ErrorCode { get; set; }

        [ProtoMember(2)]
        public string Description { get; set; }

        public uint PayloadType => 50;
    }

    [ProtoContract]
    public class ProtoHeartbeatEvent : IHasPayloadType
    {
        public uint PayloadType => 51;
    }

    public sealed class ProtoMessageMapModule : ProtobufTypesMapModule
    {
        public ProtoMessageMapModule() : base(typeof(ProtoMessage)) { }
    }

    public sealed class CommonMessagesMapModule : ProtobufTypesMapModule
    {
        public CommonMessagesMapModule() : base(typeof(ProtoHeartbeatEvent)) { }
    }

    public sealed class CommonModelMessagesMapModule : ProtobufTypesMapModule
    {
        public CommonModelMessagesMapModule() : base(typeof(ProtoErrorRes)) { }
    }

    /// <summary>
    /// protobuf-net's default model, which may be used from any thread.
    /// </summary>
    public static class ThreadSafeProtoSerializer
    {
        public static void Serialize(Stream stream, object value)
        {
            RuntimeTypeModel.Default.Serialize(stream, value);
        }

        public static object Deserialize(Type type, Stream stream)
        {
            return RuntimeTypeModel.Default.Deserialize(stream, null, type);
        }
    }

    [Flags]
    public enum ListPropertyOptions
    {
        None = 0,
        LogOnlyIfTestToolsEnabled = 1,
        ShouldAlwaysLog = 2
    }

    public interface ILoggableProtoObject
    {
        void Log(IProtoLogBuilder builder);
    }

    public interface IProtoLogBuilder
    {
        IProtoLogBuilder Property<T>(T value, string name);
        IProtoLogBuilder Property<T>(T value, bool isSpecified, string name);
        IProtoLogBuilder StringProperty(string value, string name);
        IProtoLogBuilder StringProperty(string value, string name, int maxLoggedLength);
        IProtoLogBuilder StringProperty(string value, bool isSpecified, string name, int maxLoggedLength);
        IProtoLogBuilder SecureProperty(string value, string name);
        IProtoLogBuilder SecureProperty(string value, bool isSpecified, string name);
        IProtoLogBuilder SecureProperty<T>(T value, string name) where T : struct;
        IProtoLogBuilder SecureProperty<T>(T value, bool isSpecified, string name) where T : struct;
        IProtoLogBuilder ListProperty<T>(IList<T> values, string name, ListPropertyOptions options = ListPropertyOptions.None);
        IProtoLogBuilder Count<T>(IList<T> values, string name);
        IProtoLogBuilder TimestampProperty(long timestamp, string name);
        IProtoLogBuilder TimestampProperty(long timestamp, bool isSpecified, string name);
        IProtoLogBuilder TimestampProperty(ulong timestamp, string name);
        IProtoLogBuilder TimestampProperty(ulong timestamp, bool isSpecified, string name);
        IProtoLogBuilder TimestampInMinutesProperty(long timestamp, string name);
        IProtoLogBuilder TimestampInMinutesProperty(long timestamp, bool isSpecified, string name);
        StringBuilder Build();
    }
}

namespace Core.Connection.Protobuf.Common.Extensions
{
    public static class ServerQuoteExtensions
    {
        /// <summary>
        /// Server quotes carry prices as integers of 1/100000.
        /// </summary>
        public static double ToDoubleFromServerQuote(this ulong quote) => quote / 100000d;
    }
}
