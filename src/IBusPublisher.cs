/*
 * Publishing contract: send one message of type T and return a task to await.
 */
using System.Threading.Tasks;

namespace Core.RabbitMqTransport
{
    public interface IBusPublisher<T>
    {
        Task Publish(T message);
    }
}
