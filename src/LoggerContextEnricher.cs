/*
 * A Serilog enricher that copies every logger logical-context entry onto each log event as a
 * property.
 */
using System.Linq;
using Core.Extensions;
using Core.Logging.LoggerContext;
using Serilog.Core;
using Serilog.Events;

namespace Core.Logging
{
    public class LoggerContextEnricher : ILogEventEnricher
    {
        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            // Passing true destructures complex values; AddOrUpdateProperty overwrites any
            // existing property with the same key.
            LoggerLogicalContext
                .GetAll()
                .Select(pair => propertyFactory.CreateProperty(pair.Key, pair.Value, true))
                .ToList()
                .ForAll(logEvent.AddOrUpdateProperty);
        }
    }
}
