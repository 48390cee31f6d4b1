using System.ServiceModel;

namespace KEd3coemBD.KactusDiscovery
{
    /// <summary>
    /// Builds a net.tcp session channel of contract T to net.tcp://server:port/Name, where Name is
    /// the contract's name without its leading I.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string server, string port)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            EndpointAddress address = new EndpointAddress("net.tcp://" + server + ":" + port + "/" + typeof(T).Name.Substring(1));
            this.Channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
