using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Abre el lado cliente de la sesión WCF con el servidor de aplicaciones: net.tcp://valueA/valueB
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; }

        /// <param name="valueA">Servidor y puerto, p. ej. localhost:8090</param>
        /// <param name="valueB">Nombre del servicio</param>
        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> fabrica = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                                                              new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
            Channel = fabrica.CreateChannel();
        }
    }
}
