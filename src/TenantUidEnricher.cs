using Serilog.Core;
using Serilog.Events;

namespace Core.Logging;

/// <summary>
/// Enriches log events with tenant UID (opaque tenant identifier) from the current context.
/// </summary>
public sealed class TenantUidEnricher : ILogEventEnricher
{
    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        // Get tenant UID from ambient context
        string? tenantUid = LoggingContext.TenantUid;
        
        // Null or empty tenant UIDs add nothing.
        if (!string.IsNullOrEmpty(tenantUid))
        {
            // An existing tenant_uid on the event is kept.
            logEvent.AddPropertyIfAbsent(
                propertyFactory.CreateProperty("tenant_uid", tenantUid));
        }
    }
}
