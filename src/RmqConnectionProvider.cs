/*
 * Builds a RabbitMQ connection factory from the options and keeps a single connection behind a
 * lock, replacing it whenever it is not open. RmqModelProvider opens its channel on whatever
 * GetConnection returns.
 */
using System;
using Microsoft.Extensions.Options;
using RabbitMQ.Client;

namespace Core.RabbitMqTransport
{
    /// <summary>
    /// Hands out one shared connection, opened on first use and again once it has closed.
    /// </summary>
    public class RmqConnectionProvider : IDisposable
    {
        private readonly ConnectionFactory _factory = new ConnectionFactory();
        private readonly object _lock = new object();
        private IConnection _connection;

        public RmqConnectionProvider(IOptions<RmqConnectionProviderOptions> options)
        {
            var settings = options.Value;
            // A null setting keeps the factory's own value. Port is int?, so only a missing value,
            // not 0, falls back to the default.
            _factory.HostName = settings.HostName ?? _factory.HostName;
            _factory.Port = settings.Port ?? _factory.Port;
            _factory.VirtualHost = settings.VirtualHost ?? _factory.VirtualHost;
            _factory.UserName = settings.UserName ?? _factory.UserName;
            _factory.Password = settings.Password ?? _factory.Password;
        }

        public IConnection GetConnection()
        {
            // The lock makes concurrent callers share one connection instead of each opening their
            // own.
            lock (_lock)
            {
                // The result is true only for an existing, open connection. A null connection and
                // a closed one both lead here, and the old one is disposed before the new one is
                // made.
                if (_connection?.IsOpen != true)
                {
                    _connection?.Dispose();
                    _connection = _factory.CreateConnection();
                }

                return _connection;
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _connection?.Dispose();
            }
        }
    }
}
