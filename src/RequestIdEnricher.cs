using Serilog.Core;
using Serilog.Events;

namespace Core.Logging;

/// <summary>
/// Enriches log events with request ID from the current context.
/// Useful for distributed tracing when correlation ID is not sufficient.
/// </summary>
public sealed class RequestIdEnricher : ILogEventEnricher
{
    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        // Get request ID from ambient context
        string? requestId = LoggingContext.RequestId;
        
        // Blank request IDs add no request_id property.
        if (!string.IsNullOrEmpty(requestId))
        {
            // An existing request_id on the event is kept.
            logEvent.AddPropertyIfAbsent(
                propertyFactory.CreateProperty("request_id", requestId));
        }
    }
}
