// Stand-in del servidor de aplicaciones Kactus (IKSoProbaWCF): hospeda el contrato de Reference.cs en
// net.tcp://localhost:PUERTO/KSoProbaWCF, una instancia por sesión, sobre una base SQLite compartida.
// Uso: mono KSoProbaWCF.exe PUERTO [BASE]   (sin BASE, la base queda en memoria)
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;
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
            Console.WriteLine("Escuchando en " + punto.Address);
            Thread.Sleep(Timeout.Infinite);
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
