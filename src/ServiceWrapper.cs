using System;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a sessionful net.tcp channel of contract T to net.tcp://address/serviceName, where
    /// address is the server's host:port and serviceName the service's name. object[] is added as a
    /// known type to every operation, so that arrays travel inside object parameters and results
    /// even where the contract declares no known type.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string address, string serviceName)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + address + "/" + serviceName));
            foreach (OperationDescription operation in factory.Endpoint.Contract.Operations)
                operation.KnownTypes.Add(typeof(object[]));
            Channel = factory.CreateChannel();
        }
    }
}
