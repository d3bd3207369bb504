using Serilog.Core;
using Serilog.Events;

namespace Core.Logging;

/// <summary>
/// Enriches log events with HTTP method from the current context.
/// </summary>
public sealed class HttpMethodEnricher : ILogEventEnricher
{
    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        string? httpMethod = LoggingContext.HttpMethod;
        
        // Skips null or empty values so the event carries no empty http_method property.
        if (!string.IsNullOrEmpty(httpMethod))
        {
            // An existing http_method property on the event wins over the ambient value.
            logEvent.AddPropertyIfAbsent(
                propertyFactory.CreateProperty("http_method", httpMethod));
        }
    }
}
