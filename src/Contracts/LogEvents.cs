namespace Core.Contracts;

/// <summary>
/// One diagnostics entry as the memory store, the diagnostics sinks and remote ingestion see it.
/// </summary>
public interface ILogEvent
{
    DateTime TimestampUtc { get; }
    string Level { get; }
    string Message { get; }
    string MessageTemplate { get; }
    string? Exception { get; }
    string? ApplicationName { get; }
    string? EnvironmentName { get; }
    string? DeviceName { get; }
    string? Topic { get; }
    Dictionary<string, string?>? Properties { get; }
}

/// <summary>
/// Settable entry; CoreLoggingJsonContext serializes it for remote ingestion.
/// </summary>
public sealed class AppDiagnosticsLogEvent : ILogEvent
{
    public DateTime TimestampUtc { get; set; }
    public string Level { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public string MessageTemplate { get; set; } = string.Empty;
    public string? Exception { get; set; }
    public string? ApplicationName { get; set; }
    public string? EnvironmentName { get; set; }
    public string? DeviceName { get; set; }
    public string? Topic { get; set; }
    public Dictionary<string, string?>? Properties { get; set; }
}
