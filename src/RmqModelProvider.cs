/*
 * Keeps one channel on the connection from RmqConnectionProvider and recreates it under a lock
 * whenever it is not open. BusPublisher locks that same channel while publishing. Disposing this
 * class also disposes the connection provider.
 */
using System;
using RabbitMQ.Client;

namespace Core.RabbitMqTransport
{
    /// <summary>
    /// Hands out one channel on the provider's connection, opened again once it has closed.
    /// </summary>
    public class RmqModelProvider : IDisposable
    {
        private readonly RmqConnectionProvider _connectionProvider;
        private readonly object _lock = new object();
        private IModel _model;

        public RmqModelProvider(RmqConnectionProvider connectionProvider)
        {
            _connectionProvider = connectionProvider;
        }

        public IModel GetModel()
        {
            lock (_lock)
            {
                if (_model?.IsOpen != true)
                {
                    _model?.Dispose();
                    // GetConnection may reopen the connection first, so a closed connection and
                    // its closed channel are both replaced in one call.
                    _model = _connectionProvider.GetConnection().CreateModel();
                }

                return _model;
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _model?.Dispose();
            }

            _connectionProvider.Dispose();
        }
    }
}
