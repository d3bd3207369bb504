using Serilog.Core;
using Serilog.Events;

namespace Core.Logging;

/// <summary>
/// Enriches log events with HTTP route template from the current context.
/// </summary>
public sealed class RouteEnricher : ILogEventEnricher
{
    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        string? route = LoggingContext.Route;
        
        // Null or empty routes add no route property.
        if (!string.IsNullOrEmpty(route))
        {
            // An existing route property on the event is kept.
            logEvent.AddPropertyIfAbsent(
                propertyFactory.CreateProperty("route", route));
        }
    }
}
