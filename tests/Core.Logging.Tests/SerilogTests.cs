/*
 * Checks two Serilog integrations. LoggerContextEnricher puts logical-context pairs onto events,
 * and AddGalnotoSerilog makes Serilog the host's logger factory.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Logging.LoggerContext;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Serilog.Extensions.Logging;
using Xunit;

namespace Core.Logging.Tests
{
    public class SerilogTests
    {
        /// <summary>
        /// Keeps emitted events in memory so a test can inspect them right after logging.
        /// </summary>
        private class EventSink : List<LogEvent>, ILogEventSink
        {
            public void Emit(LogEvent logEvent) => Add(logEvent);
        }

        [Fact]
        public void EnricherReplacesPropertyWithDestructuredContextValue()
        {
            var sink = new EventSink();
            using var logger = new LoggerConfiguration()
                .Enrich.With(new LoggerContextEnricher())
                .WriteTo.Sink(sink)
                .CreateLogger();
            // The key matches the template's property name, so the context value and the message
            // argument compete for the same property.
            LoggerLogicalContext.Set("User", new { Id = 7 });

            logger.Information("Hello {User}", "plain");

            // The User property is a structure rather than the string "plain", which shows the
            // context value replaced the argument and was destructured into its Id field.
            var user = Assert.IsType<StructureValue>(Assert.Single(sink).Properties["User"]);
            Assert.Equal("7", user.Properties.Single(property => property.Name == "Id").Value.ToString());
        }

        [Fact]
        public void HostSetupHandsLoggingToSerilog()
        {
            using var host = Host.CreateDefaultBuilder().AddGalnotoSerilog().Build();

            Assert.IsType<SerilogLoggerFactory>(host.Services.GetRequiredService<ILoggerFactory>());
            // Without any registered ILoggerProvider, all logging goes through Serilog alone.
            Assert.Empty(host.Services.GetServices<ILoggerProvider>());
        }
    }
}
