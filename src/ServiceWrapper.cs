namespace KactusDiscovery {
    using System.ServiceModel;

    /// <summary>
    /// Builds a client channel of T to the service valueB on the application server valueA
    /// (host:port), over net.tcp, which gives the session that the contract requires.
    /// </summary>
    internal class ServiceWrapper<T> {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB) {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
            this.Channel = factory.CreateChannel();
        }
    }
}
