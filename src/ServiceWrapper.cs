/*
 * Creates a typed channel of contract T to the KNmHnusaWCF endpoint at the given host and port,
 * over net.tcp without security, once in the constructor; callers reach the server through
 * Channel.
 */
using System.ServiceModel;

namespace KactusDiscovery
{
    // Canal WCF hacia el servidor de aplicaciones en net.tcp://host:port/KNmHnusaWCF.
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + ":" + port + "/KNmHnusaWCF"));
            Channel = factory.CreateChannel();
        }
    }
}
