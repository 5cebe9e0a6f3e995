using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the channel of contract T to net.tcp://{pStServidor}:{pStPuerto}/{name of T}, where
    /// pStServidor is the application server's host and pStPuerto its port. The contract requires a
    /// session, which NetTcpBinding gives through its transport session.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string pStServidor, string pStPuerto)
        {
            ChannelFactory<T> lFactory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress(string.Format("net.tcp://{0}:{1}/{2}", pStServidor, pStPuerto, typeof(T).Name)));
            Channel = lFactory.CreateChannel();
        }
    }
}
