using Serilog.Core;
using Serilog.Events;

namespace Core.Logging;

/// <summary>
/// Enriches log events with user UID from the current context.
/// </summary>
public sealed class UserUidEnricher : ILogEventEnricher
{
    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        // Get user UID from ambient context
        string? userUid = LoggingContext.UserUid;
        
        // Null or empty user UIDs add nothing.
        if (!string.IsNullOrEmpty(userUid))
        {
            // An existing user_uid on the event is kept.
            logEvent.AddPropertyIfAbsent(
                propertyFactory.CreateProperty("user_uid", userUid));
        }
    }
}
