using System.Threading.Tasks;
using Core.Serialization;
using RabbitMQ.Client;

namespace Core.RabbitMqTransport
{
    /// <summary>
    /// Publishes each message as bytes to one exchange with an empty routing key; the exchange is
    /// not declared here.
    /// </summary>
    public class BusPublisher<T> : IBusPublisher<T>
    {
        private readonly RmqModelProvider _modelProvider;
        private readonly string _exchangeName;
        private readonly JsonByteObjectConverter<T> _converter;

        public BusPublisher(
            RmqModelProvider modelProvider,
            string exchangeName,
            JsonByteObjectConverter<T> converter)
        {
            _modelProvider = modelProvider;
            _exchangeName = exchangeName;
            _converter = converter;
        }

        public Task Publish(T message)
        {
            var body = _converter.ToBytes(message);
            var model = _modelProvider.GetModel();

            // A channel is not thread-safe: publishes on it never overlap.
            lock (model)
            {
                model.BasicPublish(_exchangeName, string.Empty, null, body);
            }

            return Task.CompletedTask;
        }
    }
}
