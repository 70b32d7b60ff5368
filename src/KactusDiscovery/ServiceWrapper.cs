using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a new WCF client channel of contract T to the application server at host valueA,
    /// TCP port valueB, on each construction.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; }

        public ServiceWrapper(string valueA, string valueB)
        {
            EndpointAddress address = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name);
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address).CreateChannel();
        }
    }
}
