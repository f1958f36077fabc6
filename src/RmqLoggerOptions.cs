/*
 * Adds the target exchange and the minimum log level to the inherited RabbitMQ connection options.
 */
using Core.RabbitMqTransport;
using Microsoft.Extensions.Logging;

namespace Core.Logging
{
    public class RmqLoggerOptions : RmqConnectionProviderOptions
    {
        public string ExchangeName { get; set; }
        public LogLevel LogLevel { get; set; }
    }
}
