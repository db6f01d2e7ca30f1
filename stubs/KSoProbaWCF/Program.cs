// Stand-in del servidor de aplicaciones Kactus (IKSoProbaWCF): hospeda el contrato de Reference.cs en
// net.tcp://localhost:PUERTO/KSoProbaWCF, una instancia por sesión, sobre una base SQLite compartida.
// Uso: mono KSoProbaWCF.exe PUERTO [BASE]   (sin BASE, la base queda en memoria)
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using Mono.Data.Sqlite;

namespace KSoProbaWCF
{
    class Program
    {
        static void Main(string[] args)
        {
            Servicio.Conexion = new SqliteConnection("Data Source=" + (args.Length > 1 ? args[1] : ":memory:"));
            Servicio.Conexion.Open();

            ServiceHost host = new ServiceHost(typeof(Servicio));
            ServiceEndpoint punto = host.AddServiceEndpoint(typeof(KSoProbaBD.ServiceReference.IKSoProbaWCF),
                new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + args[0] + "/KSoProbaWCF");

            // El despachador de Mono ignora [ServiceKnownType] en las operaciones sincronas: se agrega object[] aqui
            foreach (OperationDescription operacion in punto.Contract.Operations)
            {
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new Serializador(operacion));
            }

            host.Open();
            foreach (ChannelDispatcher despachador in host.ChannelDispatchers) despachador.ErrorHandlers.Add(new Fallas());
            Console.WriteLine("Escuchando en " + punto.Address);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    // Mono responde las excepciones con un fallo sin su texto y sin RelatesTo, que el cliente no reconoce:
    // aqui el fallo lleva el texto de la excepcion y responde al mensaje que lo causo
    class Fallas : IErrorHandler
    {
        public bool HandleError(Exception error) { return true; }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            MessageHeaders entrada = OperationContext.Current.IncomingMessageHeaders;
            fault = Message.CreateMessage(version, new FaultCode("Sender"), error.Message, entrada.Action);
            fault.Headers.RelatesTo = entrada.MessageId;
        }
    }

    class Serializador : DataContractSerializerOperationBehavior
    {
        public Serializador(OperationDescription operacion) : base(operacion) { }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            List<Type> tipos = new List<Type>(knownTypes ?? new Type[0]);
            tipos.Add(typeof(object[]));
            return base.CreateSerializer(type, name, ns, tipos);
        }
    }
}
