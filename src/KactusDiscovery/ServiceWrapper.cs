using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a new WCF client channel of contract T to the application server at host and TCP
    /// port on each construction.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; }

        public ServiceWrapper(string host, string port)
        {
            EndpointAddress address = new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name);
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address).CreateChannel();
        }
    }
}
