using Serilog.Core;
using Serilog.Events;

namespace Core.Logging;

/// <summary>
/// Enriches log events with HTTP response status code from the current context.
/// </summary>
public sealed class StatusCodeEnricher : ILogEventEnricher
{
    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        // Only a value that is set is emitted; 0 would still be written.
        int? statusCode = LoggingContext.StatusCode;
        
        if (statusCode.HasValue)
        {
            // Stored as an integer property; an existing status_code is kept.
            logEvent.AddPropertyIfAbsent(
                propertyFactory.CreateProperty("status_code", statusCode.Value));
        }
    }
}
