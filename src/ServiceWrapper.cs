namespace KactusDiscovery {
    using System.ServiceModel;

    /// <summary>
    /// Builds a client channel of T to the service named service on the application server appServer
    /// (host:port), over net.tcp, which gives the session that the contract requires.
    /// </summary>
    internal class ServiceWrapper<T> {
        public T Channel { get; private set; }

        public ServiceWrapper(string appServer, string service) {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + appServer + "/" + service));
            this.Channel = factory.CreateChannel();
        }
    }
}
