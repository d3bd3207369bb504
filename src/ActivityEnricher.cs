/*
 * Copies the ambient Activity's trace and span identifiers onto each Serilog event so log lines
 * can be matched to distributed traces.
 */
using System.Diagnostics;
using Serilog.Core;
using Serilog.Events;

namespace Core.Logging;

public sealed class ActivityEnricher : ILogEventEnricher
{
    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        var activity = Activity.Current;
        if (activity == null) return;

        // AddPropertyIfAbsent keeps any TraceId or SpanId the event already carries.
        if (!string.IsNullOrEmpty(activity.TraceId.ToString()))
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("TraceId", activity.TraceId.ToString()));

        if (!string.IsNullOrEmpty(activity.SpanId.ToString()))
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("SpanId", activity.SpanId.ToString()));
    }
}
