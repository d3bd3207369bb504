using Serilog.Core;
using Serilog.Events;

namespace Core.Logging;

/// <summary>
/// Enriches log events with tenant ID from the current context.
/// </summary>
public sealed class TenantIdEnricher : ILogEventEnricher
{
    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        // Get tenant ID from ambient context
        int? tenantId = LoggingContext.TenantId;
        
        // Any set tenant ID is emitted, including 0.
        if (tenantId.HasValue)
        {
            // Added as an int; an existing TenantId property on the event is kept.
            logEvent.AddPropertyIfAbsent(
                propertyFactory.CreateProperty("TenantId", tenantId.Value));
        }
    }
}
