/*
 * Defers formatting a protobuf object for logging until ToString is called, so nothing is built
 * unless a logger actually renders it. Each ToString call creates a new ProtoLogBuilder and lets
 * the object describe itself into it. Objects that are not ILoggableProtoObject produce only the
 * builder's header and framing, with no properties.
 */
using Core.Connection.Protobuf.Common;
using Core.Framework.Extension.Application.Configuration;

namespace Common.Connection.Implementation.Log
{
    public class PostponedStringBuilderWrapper
    {
        private readonly IShowDevelopmentFeatures _showDevelopmentFeatures;
        private readonly IVerboseLoggingProvider _verboseLoggingProvider;

        public PostponedStringBuilderWrapper(object protobufObject, IShowDevelopmentFeatures showDevelopmentFeatures,
            IVerboseLoggingProvider verboseLoggingProvider)
        {
            ProtobufObject = protobufObject;
            _showDevelopmentFeatures = showDevelopmentFeatures;
            _verboseLoggingProvider = verboseLoggingProvider;
        }

        public override string ToString()
        {
            var protoLogBuilder = new ProtoLogBuilder(ProtobufObject, _showDevelopmentFeatures, _verboseLoggingProvider);
            (ProtobufObject as ILoggableProtoObject)?.Log(protoLogBuilder);

            return protoLogBuilder.Build().ToString();
        }

        public object ProtobufObject { get; }
    }
}
