/*
 * Builds a WCF client channel for contract T over net.tcp with no security. The channel goes to
 * the fixed KNmCtrchWCF path on the given host and port. Before the channel is created, each
 * contract operation's stock DataContractSerializerOperationBehavior is swapped for one that adds
 * the operation's own known types to every serializer it creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Xml;

namespace KactusDiscovery
{
    /// <summary>
    /// Makes the WCF session channel to the application server at
    /// net.tcp://{host}:{port}/KNmCtrchWCF.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + ":" + port + "/KNmCtrchWCF"));
            // The swap runs before CreateChannel, which opens the factory and reads the endpoint
            // description; changing behaviors after that would not reach this channel.
            KnownTypesSerializerBehavior.ApplyTo(factory.Endpoint.Contract);
            Channel = factory.CreateChannel();
        }
    }

    /// <summary>
    /// Gives the serializer the operation's own known types ([ServiceKnownType]), which Mono
    /// passes only for asynchronous operations. Used by the client and by the server.
    /// </summary>
    public class KnownTypesSerializerBehavior : DataContractSerializerOperationBehavior
    {
        readonly OperationDescription operation;

        public KnownTypesSerializerBehavior(OperationDescription operation) : base(operation)
        {
            this.operation = operation;
        }

        public static void ApplyTo(ContractDescription contract)
        {
            foreach (OperationDescription operation in contract.Operations)
            {
                // The stock behavior is removed first so that only the replacement is left to
                // create this operation's serializers.
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownTypesSerializerBehavior(operation));
            }
        }

        IEnumerable<Type> KnownTypes(IList<Type> knownTypes)
        {
            // A null list becomes empty, and Union drops duplicates: a list of {A} with operation
            // types {A, B} gives {A, B}.
            return (knownTypes ?? new List<Type>()).Union(operation.KnownTypes);
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, KnownTypes(knownTypes));
        }

        /// <summary>
        /// Both overloads go through KnownTypes, so the operation's types are added whichever form
        /// WCF calls.
        /// </summary>
        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, KnownTypes(knownTypes));
        }
    }
}
