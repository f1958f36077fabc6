/*
 * Builds a RabbitMQ connection provider, a model provider and a JSON publisher from the bound
 * options once, at construction. Every logger it creates shares that publisher.
 */
using Core.RabbitMqTransport;
using Core.Serialization;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Core.Logging
{
    public class RmqLoggerProvider : ILoggerProvider
    {
        private readonly RmqLoggerOptions _options;
        private readonly RmqConnectionProvider _connectionProvider;
        private readonly RmqModelProvider _modelProvider;
        private readonly IBusPublisher<LogMessage> _publisher;
        private readonly IHostEnvironment _hostingEnvironment;

        public RmqLoggerProvider(
            IOptions<RmqLoggerOptions> settings,
            IHostEnvironment hostingEnvironment)
        {
            _options = settings.Value;
            // Wrapping the already-resolved options gives the connection provider the same values,
            // including the connection settings inherited from RmqConnectionProviderOptions.
            _connectionProvider = new RmqConnectionProvider(new OptionsWrapper<RmqLoggerOptions>(_options));
            _modelProvider = new RmqModelProvider(_connectionProvider);
            _publisher = new BusPublisher<LogMessage>(_modelProvider, _options.ExchangeName, new JsonByteObjectConverter<LogMessage>());
            _hostingEnvironment = hostingEnvironment;
        }

        public ILogger CreateLogger(string categoryName)
        {
            // Loggers share the minimum level and the publisher; only the category differs.
            return new RmqLogger(_options.LogLevel, categoryName, _publisher, _hostingEnvironment);
        }

        public void Dispose()
        {
            _modelProvider?.Dispose();
        }
    }
}
