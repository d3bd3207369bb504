using Serilog.Core;
using Serilog.Events;

namespace Core.Logging;

/// <summary>
/// Enriches log events with subsystem context from the current context.
/// The subsystem identifies which service/component generated the log.
/// </summary>
public sealed class SubsystemEnricher : ILogEventEnricher
{
    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        // Get subsystem from ambient context
        string? subsystem = LoggingContext.Subsystem;
        
        // Blank subsystems add no property.
        if (!string.IsNullOrEmpty(subsystem))
        {
            // An existing subsystem property on the event is kept.
            logEvent.AddPropertyIfAbsent(
                propertyFactory.CreateProperty("subsystem", subsystem));
        }
    }
}
