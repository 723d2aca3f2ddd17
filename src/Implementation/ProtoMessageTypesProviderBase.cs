/*
 * Supplies the payload-type-to-CLR-type mapping, built on first request from the module list and
 * then cached for all later calls. Module order matters because ProtobufTypesMapping returns the
 * first module that knows a payload type. Subclasses can override GetModules to change or extend
 * the set; it is consulted only when the cache is empty.
 */
namespace Common.Connection.Implementation
{
    using Core.Connection.Protobuf.CId.Messages;
    using Core.Connection.Protobuf.Common;
    using Core.Connection.Protobuf.JavaMirror.Messages;
    using Core.Connection.Protobuf.Server.Common;

    public abstract class ProtoMessageTypesProviderBase : IProtoMessageTypesProvider
    {
        private ProtobufTypesMapping _protobufTypesMapping;
        
        public ProtobufTypesMapping GetMapping()
        {
            return _protobufTypesMapping ?? (_protobufTypesMapping = new ProtobufTypesMapping(GetModules()));
        }

        protected virtual IProtobufTypesMapModule[] GetModules()
        {
            return new IProtobufTypesMapModule[]
            {
                new CIDMessagesMapModule(),
                new CommonMessagesMapModule(),
                new CommonModelMessagesMapModule(),
                new CSMessagesMapModule(),
                new HubCloudMessagesMapModule(),
                new JMMessagesMapModule(),
                new ProtoMessageMapModule(),
                new UPMessagesMapModule()
            };
        }
    }
}
