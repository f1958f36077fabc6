namespace Core.RabbitMqTransport
{
    /// <summary>
    /// Broker connection settings; each one left unset keeps ConnectionFactory's default.
    /// </summary>
    public class RmqConnectionProviderOptions
    {
        public string HostName { get; set; }
        public int? Port { get; set; }
        public string VirtualHost { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
