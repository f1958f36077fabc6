/*
 * Registers RmqLoggerProvider as a singleton logging provider, optionally binding RmqLoggerOptions
 * from a delegate or from configuration. Every overload is marked obsolete in favor of Serilog.
 */
using System;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Core.Logging
{
    public static class RmqLoggingBuilderExtensions
    {
        [Obsolete("Use Serilog instead.")]
        public static ILoggingBuilder AddRmq(this ILoggingBuilder builder)
        {
            builder.Services.AddSingleton<ILoggerProvider, RmqLoggerProvider>();
            return builder;
        }

        [Obsolete("Use Serilog instead.")]
        public static ILoggingBuilder AddRmq(
            this ILoggingBuilder builder,
            Action<RmqLoggerOptions> configure)
        {
            // Reuses the parameterless overload, so each call adds one provider registration and
            // then layers the options setup on top of it.
            builder.AddRmq();
            builder.Services.Configure(configure);
            return builder;
        }

        [Obsolete("Use Serilog instead.")]
        public static ILoggingBuilder AddRmq(
            this ILoggingBuilder builder,
            IConfiguration configuration)
        {
            builder.AddRmq();
            // Binds the configuration keys to option properties such as ExchangeName, LogLevel and
            // the inherited connection settings.
            builder.Services.Configure<RmqLoggerOptions>(configuration);
            return builder;
        }
    }
}
