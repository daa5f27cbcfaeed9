using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds a session channel of contract T to net.tcp://{valueA}/{valueB}: valueA names the server
    /// (host:port), valueB the service on it. The channel is not opened here: WCF opens it on the
    /// first call, so an unreachable server surfaces in that call.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + "/" + valueB)).CreateChannel();
        }
    }
}
