// Stand-in for the application server: hosts KEd3coemService at net.tcp://localhost:PORT/KEd3coemWCF.
// Start: mono KEd3coemServer.exe PORT USER:PASSWORD [USER:PASSWORD ...]
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using System.Xml;
using KEd3coemBD.ServiceReference;

namespace KEd3coemServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            for (int i = 1; i < args.Length; i++)
            {
                string[] usuario = args[i].Split(new char[] { ':' }, 2);
                KEd3coemService.Usuarios[usuario[0]] = usuario[1];
            }
            KEd3coemService.CrearTablas();

            ServiceHost host = new ServiceHost(typeof(KEd3coemService), new Uri("net.tcp://localhost:" + args[0] + "/"));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKEd3coemWCF), new NetTcpBinding(SecurityMode.None), "KEd3coemWCF");
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownTypesBehavior(operation));
            }
            host.Open();
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
            {
                dispatcher.ErrorHandlers.Add(new FaultHandler());
            }
            Console.WriteLine("listening on " + endpoint.Address.Uri);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    /// <summary>
    /// Mono's dispatcher drops the contract's per-operation ServiceKnownType for synchronous
    /// operations, so an object[] in an object slot can't be written. This passes the operation's
    /// KnownTypes to each serializer it creates.
    /// </summary>
    public class KnownTypesBehavior : DataContractSerializerOperationBehavior
    {
        private readonly IList<Type> knownTypes;

        public KnownTypesBehavior(OperationDescription operation) : base(operation)
        {
            this.knownTypes = operation.KnownTypes;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, this.knownTypes);
        }

        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, this.knownTypes);
        }
    }

    /// <summary>
    /// Mono sends no reply for an operation that throws: it writes its own fault with an empty
    /// fault code, which fails, and it does not relate the fault to the request. This writes the
    /// exception's text as a fault that the caller can read.
    /// </summary>
    public class FaultHandler : IErrorHandler
    {
        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            fault = Message.CreateMessage(version, MessageFault.CreateFault(new FaultCode("Sender"), error.Message), "http://www.w3.org/2005/08/addressing/soap/fault");
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }
    }
}
