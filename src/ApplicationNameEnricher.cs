/*
 * Stamps every Serilog event with an application name fixed at construction, falling back to
 * "Unknown" when none was given.
 */
using Serilog.Core;
using Serilog.Events;

namespace Core.Logging;

public sealed class ApplicationNameEnricher : ILogEventEnricher
{
    private readonly string _applicationName;

    public ApplicationNameEnricher(string applicationName)
    {
        _applicationName = applicationName;
    }

    /// <summary>
    /// Null, empty and whitespace-only names all yield "Unknown".
    /// </summary>
    private string ApplicationName => string.IsNullOrWhiteSpace(_applicationName)
        ? "Unknown"
        : _applicationName;

    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        logEvent.AddPropertyIfAbsent(
            propertyFactory.CreateProperty("ApplicationName", ApplicationName));
    }
}
