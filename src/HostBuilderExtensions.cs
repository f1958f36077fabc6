/*
 * Clears the host's default logging providers, adds the debug provider only while a debugger is
 * attached, and registers Serilog as the host's logger.
 */
using System.Diagnostics;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Serilog;

namespace Core.Logging
{
    public static class HostBuilderExtensions
    {
        public static IHostBuilder AddGalnotoSerilog(this IHostBuilder builder)
        {
            builder.ConfigureLogging((context, loggingBuilder) =>
            {
                // Clearing first means that only the providers added in this callback remain.
                loggingBuilder.ClearProviders();

                if (Debugger.IsAttached)
                {
                    loggingBuilder.AddDebug();
                }
            });

            builder.UseSerilog((context, configuration) => { });

            return builder;
        }
    }
}
