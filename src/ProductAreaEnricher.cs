using Serilog.Core;
using Serilog.Events;

namespace Core.Logging;

/// <summary>
/// Enriches log events with product area from the current context.
/// </summary>
public sealed class ProductAreaEnricher : ILogEventEnricher
{
    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        // Get product area from ambient context
        string? productArea = LoggingContext.ProductArea;
        
        // Null or empty product area adds nothing to the event.
        if (!string.IsNullOrEmpty(productArea))
        {
            // An existing product_area property on the event is kept.
            logEvent.AddPropertyIfAbsent(
                propertyFactory.CreateProperty("product_area", productArea));
        }
    }
}
