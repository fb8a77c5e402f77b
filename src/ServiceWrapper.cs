using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens the client channel of contract T on the application server at host valueA and port
    /// valueB, over net.tcp, which gives the session that the contract requires.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string valueA, string valueB)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress($"net.tcp://{valueA}:{valueB}/{typeof(T).Name}"));
            Channel = factory.CreateChannel();
        }

        public T Channel { get; }
    }
}
