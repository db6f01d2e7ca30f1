using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Abre el lado cliente de la sesión WCF con el servidor de aplicaciones: net.tcp://servidor/servicio
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; }

        /// <param name="servidor">Servidor y puerto, p. ej. localhost:8090</param>
        /// <param name="servicio">Nombre del servicio</param>
        public ServiceWrapper(string servidor, string servicio)
        {
            ChannelFactory<T> fabrica = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                                                              new EndpointAddress("net.tcp://" + servidor + "/" + servicio));
            Channel = fabrica.CreateChannel();
        }
    }
}
