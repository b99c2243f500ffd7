using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Xml;

namespace KactusDiscovery
{
    /* CANAL DE SESION HACIA EL SERVIDOR DE APLICACIONES:
       server ES host:puerto, service EL NOMBRE DEL SERVICIO */
    public class ServiceWrapper<T>
    {
        public T Channel { get; }

        public ServiceWrapper(string server, string service)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + server + "/" + service));
            // This runs before CreateChannel because the factory reads the operation behaviors
            // when it builds the channel.
            KnownTypesBehavior.Apply(factory.Endpoint);
            Channel = factory.CreateChannel();
        }
    }

    /* ENTREGA AL SERIALIZADOR DE CADA OPERACION SUS TIPOS CONOCIDOS ([ServiceKnownType]), QUE MONO NO LE PASA */
    public class KnownTypesBehavior : DataContractSerializerOperationBehavior
    {
        private readonly OperationDescription operation;

        public KnownTypesBehavior(OperationDescription operation) : base(operation)
        {
            this.operation = operation;
        }

        public static void Apply(ServiceEndpoint endpoint)
        {
            foreach (var operation in endpoint.Contract.Operations)
            {
                // Removing the default behavior first leaves KnownTypesBehavior as the operation's
                // only serializer behavior.
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownTypesBehavior(operation));
            }
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            // The knownTypes argument is set aside, and the types come from the operation
            // description kept by the constructor.
            return base.CreateSerializer(type, name, ns, operation.KnownTypes);
        }

        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, operation.KnownTypes);
        }
    }
}
