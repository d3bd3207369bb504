/*
 * Turns each log call for one category into an event record and sends it to an optional in-memory
 * store, a console logger (the given one or ConsoleLogger.Default) and an optional diagnostics
 * sink written in the background. BeginScope puts identity keys and caller pairs into the ambient
 * AsyncScope, and Log reads that scope back through BuildProperties, keeping only non-identity
 * keys as event properties.
 */
using System.Diagnostics;
using System.Text.Json;
using Contracts.Abstractions;
using Contracts.Diagnostics.Support;
using Core.Contracts;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Core.Logging;

internal sealed class CategoryLogger(
    string category,
    string appName,
    string envName,
    string? devName,
    MemoryLogStore? inmem,
    IConsoleLogger? console,
    IDiagnosticsSink? sink)
    : ILogger
{
    public IDisposable? BeginScope<TState>(TState state) where TState : notnull
    {
        // The scope carries the fixed identity keys, with topic and source context both set to the
        // category, and the state's key/value pairs; an identity key keeps its value.
        var items = new Dictionary<string, object>
        {
            [AsyncScope.SourceContextKey] = category,
            [AsyncScope.ApplicationNameKey] = appName,
            [AsyncScope.AssemblyVersionKey] = AppInfo.CurrentAssemblyVersion,
            [AsyncScope.EnvironmentKey] = envName,
            [AsyncScope.DeviceKey] = devName ?? "",
            [AsyncScope.TopicKey] = category
        };
        // State that is not a key/value sequence adds nothing, so only the identity keys are
        // scoped.
        if (state is IEnumerable<KeyValuePair<string, object?>> pairs)
            foreach (var (key, value) in pairs)
                items.TryAdd(key, value!);
        return AsyncScope.Begin(items);
    }

    public bool IsEnabled(LogLevel logLevel)
    {
        // Every level except None is enabled; no minimum level is applied here.
        return logLevel != LogLevel.None;
    }

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception,
        Func<TState, Exception?, string> formatter)
    {
        if (!IsEnabled(logLevel))
            return;
        try
        {
            var message = formatter(state, exception);
            ILogEvent logEvent = new AppDiagnosticsLogEvent
            {
                TimestampUtc = DateTime.UtcNow,
                Level = logLevel.ToString(),
                Message = message,
                MessageTemplate = message,
                Exception = exception?.ToString(),
                ApplicationName = appName,
                EnvironmentName = envName,
                DeviceName = devName,
                Topic = category,
                Properties = BuildProperties()
            };

            // The in-memory copy is stored before the console write, which then gets a tag such as
            // "[Orders|Prod]", or "[Orders|Prod|Tab1]" when the device name is "Tab1", in the
            // {HttpRequest} slot.
            inmem?.Append(logEvent);

            (console ?? ConsoleLogger.Default).Log(exception, "{Message} {HttpRequest}", message,
                string.IsNullOrWhiteSpace(devName)
                    ? $"[{category}|{envName}]"
                    : $"[{category}|{envName}|{devName}]");

            // Log does not wait for the sink write to complete.
            if (sink is not null)
                TaskAsyncHelper.FireAndForget(
                    () => sink.WriteAsync(logEvent, CancellationToken.None),
                    $"Logging: {sink.Name}");
        }
        catch (Exception e)
        {
            // A failure while building or writing the event goes to debug output and then the
            // console instead of propagating from here.
            Debug.WriteLine(e);
            (console ?? ConsoleLogger.Default).Log(e, "{Message} {HttpRequest}");
        }
    }

    private static Dictionary<string, string?>? BuildProperties()
    {
        // With no ambient scope the event gets null Properties, not an empty map.
        if (!AsyncScope.TryGetCurrent(out var items))
            return null;

        // Matching ignores case, so a scope key differing from an excluded key only in letter case
        // is also dropped.
        var excludedKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            AsyncScope.SourceContextKey,
            AsyncScope.ApplicationNameKey,
            AsyncScope.AssemblyVersionKey,
            AsyncScope.EnvironmentKey,
            AsyncScope.DeviceKey,
            AsyncScope.TopicKey,
            AsyncScope.MembersNameKey,
            AsyncScope.HttpRequestKey,
            AsyncScope.HttpResponseKey,
            AsyncScope.UnitKey
        };

        // Remaining values become strings via ToString; a null value stays null.
        return items.Where(pair => !excludedKeys.Contains(pair.Key))
            .ToDictionary(pair => pair.Key, pair => pair.Value?.ToString());
    }
}
