using Serilog.Core;
using Serilog.Events;

namespace Core.Logging;

/// <summary>
/// Enriches log events with correlation ID from the current context.
/// </summary>
public sealed class CorrelationIdEnricher : ILogEventEnricher
{
    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        // Get correlation ID from ambient context
        string? correlationId = LoggingContext.CorrelationId;
        
        // Empty strings are treated like null, so an unset or blank correlation ID adds no
        // property.
        if (!string.IsNullOrEmpty(correlationId))
        {
            // AddPropertyIfAbsent keeps a CorrelationId already on the event, such as one pushed
            // onto the log context, instead of overwriting it.
            logEvent.AddPropertyIfAbsent(
                propertyFactory.CreateProperty("CorrelationId", correlationId));
        }
    }
}
