/*
 * Each test gets a fresh instance with its own exchange, a server-named queue bound to it, and a
 * host whose logger publishes there. Entries are read back as JSON to check their fields, level
 * filtering, the serialization fallback, channel recovery, failure reporting and context flow.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Core.Logging.LoggerContext;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using RabbitMQ.Client;
using Xunit;

namespace Core.Logging.Tests
{
    /// <summary>
    /// Logs through a host with AddRmq and reads the entries back from a queue bound to an exchange
    /// of the test's own, on the broker at localhost.
    /// </summary>
    public class RmqLoggingTests : IDisposable
    {
        private static readonly string Category = typeof(RmqLoggingTests).FullName;
        /// <summary>
        /// A new exchange name per test instance keeps entries from other tests out of this queue.
        /// </summary>
        private readonly string _exchange = "test-" + Guid.NewGuid();
        /// <summary>
        /// Default factory settings target localhost, so a broker must be running there.
        /// </summary>
        private readonly IConnection _connection = new ConnectionFactory().CreateConnection();
        private readonly IModel _channel;
        private readonly string _queue;

        public RmqLoggingTests()
        {
            _channel = _connection.CreateModel();
            // QueueDeclare with no arguments makes an exclusive, auto-delete queue with a
            // server-chosen name, which goes away with this connection.
            _queue = _channel.QueueDeclare().QueueName;
            DeclareExchange();
        }

        private void DeclareExchange()
        {
            // A fanout exchange delivers every message to each bound queue whatever its routing
            // key. Being auto-delete, it is removed once its last binding goes.
            _channel.ExchangeDeclare(_exchange, ExchangeType.Fanout, durable: false, autoDelete: true);
            _channel.QueueBind(_queue, _exchange, string.Empty);
        }

        /// <summary>
        /// Closing the connection also removes the exclusive queue.
        /// </summary>
        public void Dispose() => _connection.Dispose();

        private static ILogger Logger(IHost host) =>
            host.Services.GetRequiredService<ILogger<RmqLoggingTests>>();

        /// <summary>
        /// The Staging environment is what the Environment and NetCoreEnvironment assertions
        /// expect, in lowered and original form.
        /// </summary>
        private static IHost BuildHost(Action<ILoggingBuilder> logging) =>
            new HostBuilder().UseEnvironment("Staging").ConfigureLogging(logging).Build();

        private JObject Next()
        {
            // Polls with auto-ack up to 50 times, 100 ms apart, so about 5 seconds, before giving
            // up.
            for (var attempt = 0; attempt < 50; attempt++)
            {
                var result = _channel.BasicGet(_queue, true);
                if (result != null)
                    return JObject.Parse(Encoding.UTF8.GetString(result.Body.Span));
                Thread.Sleep(100);
            }

            throw new TimeoutException("no log entry arrived");
        }

        [Fact]
        public void AddRmqPublishesEachEntryInOrder()
        {
            using var host = BuildHost(logging => logging.AddRmq(options => options.ExchangeName = _exchange));

            Logger(host).LogInformation("first {Number}", 1);
            Logger(host).LogError(new InvalidOperationException("boom"), "second");

            // Both entries go through one exchange to one queue, so the first read is the
            // information entry.
            var first = Next();
            Assert.Equal(Assembly.GetEntryAssembly().GetName().Name, (string)first["AppId"]);
            Assert.Equal("staging", (string)first["Environment"]);
            Assert.Equal("Staging", (string)first["NetCoreEnvironment"]);
            Assert.Equal(Dns.GetHostName(), (string)first["MachineName"]);
            Assert.Equal("Information", (string)first["Level"]);
            Assert.Equal(Category, (string)first["Category"]);
            Assert.Equal("first 1", (string)first["Message"]);
            // No exception was passed. A missing field and a null field both cast to a null
            // string.
            Assert.Null((string)first["ExceptionString"]);

            var second = Next();
            Assert.Equal("Error", (string)second["Level"]);
            Assert.Equal("second", (string)second["Message"]);
            Assert.StartsWith("System.InvalidOperationException: boom", (string)second["ExceptionString"]);
        }

        [Fact]
        public void AddRmqFromConfigurationPublishesFromItsLevelOn()
        {
            // The keys sit at the root because AddRmq receives this configuration itself, not a
            // section of it.
            var configuration = new ConfigurationBuilder()
                .AddInMemoryCollection(new Dictionary<string, string>
                {
                    ["HostName"] = "localhost",
                    ["Port"] = "5672",
                    ["ExchangeName"] = _exchange,
                    ["LogLevel"] = "Warning"
                })
                .Build();
            using var host = BuildHost(logging => logging.AddRmq(configuration));

            Logger(host).LogInformation("below the level");
            Logger(host).LogWarning("at the level");

            Assert.Equal("at the level", (string)Next()["Message"]);
            // Had the information entry been published, it would have arrived before the warning.
            // An empty queue here shows it was filtered out.
            Assert.Null(_channel.BasicGet(_queue, true));
            // LogLevel.None is never enabled, whatever the configured minimum.
            Assert.False(Logger(host).IsEnabled(LogLevel.None));
        }

        [Fact]
        public void EntryWhoseExceptionCannotBeSerializedIsPublishedOnTheRetry()
        {
            using var host = BuildHost(logging => logging.AddRmq(options => options.ExchangeName = _exchange));
            var loop = new List<object>();
            // A list that contains itself makes the exception's Data self-referencing, so
            // serializing the exception fails on the first attempt.
            loop.Add(loop);
            var exception = new Exception("boom");
            exception.Data["loop"] = loop;

            Logger(host).LogError(exception, "looped");

            var message = Next();
            // The expected fallback replaces the exception with one whose message is prefixed,
            // while ExceptionString keeps the full ToString text.
            Assert.Equal("<truncated exception> boom", (string)message["Exception"]["Message"]);
            Assert.Equal(exception.ToString(), (string)message["ExceptionString"]);
        }

        [Fact]
        public void ChannelClosedByTheBrokerIsOpenedAgain()
        {
            using var host = BuildHost(logging => logging.AddRmq(options => options.ExchangeName = _exchange));
            // The logger's host is already built for this exchange. Deleting the exchange on the
            // test's own channel makes the logger's next publish fail at the broker.
            _channel.ExchangeDelete(_exchange);

            // Publishing to a missing exchange makes the broker close the logger's channel.
            Logger(host).LogInformation("to no exchange");
            // Gives the broker's asynchronous channel close time to reach the client, so the next
            // publish finds the channel not open.
            Thread.Sleep(500);
            // Deleting the exchange also removed its binding, so both are declared again.
            DeclareExchange();
            Logger(host).LogInformation("after the close");

            // Only the entry logged after recovery arrives; the first one went to a missing
            // exchange.
            Assert.Equal("after the close", (string)Next()["Message"]);
        }

        [Fact]
        public void UnreachableBrokerIsReportedOnStandardError()
        {
            var error = new StringWriter();
            var original = Console.Error;
            Console.SetError(error);
            try
            {
                // Port 1 points the logger at a port where the test expects no broker to answer.
                using var host = BuildHost(logging => logging.AddRmq(options => options.Port = 1));
                Logger(host).LogInformation("lost");
            }
            finally
            {
                // Console.Error is process-wide, so it is restored even if building or logging
                // throws.
                Console.SetError(original);
            }

            // The report must name the category of the logger whose entry was lost.
            Assert.Contains($"! RmqLogger: failed to log message from `{Category}`", error.ToString());
        }

        [Fact]
        public async Task ContextTravelsWithEntryAndStaysInItsFlow()
        {
            using var host = BuildHost(logging => logging.AddRmq(options => options.ExchangeName = _exchange));
            // Set on the test's own flow before logging, so the entry built by the logger carries
            // it.
            LoggerLogicalContext.Set("RequestId", "r-1");

            Logger(host).LogInformation("with context");

            Assert.Equal("r-1", (string)Next()["Context"]["RequestId"]);
            // The child flow's Set replaces only its own value; awaiting the task does not bring
            // that value back into this flow.
            await Task.Run(() => LoggerLogicalContext.Set("Child", 1));
            Assert.False(LoggerLogicalContext.GetAll().ContainsKey("Child"));
        }
    }
}
