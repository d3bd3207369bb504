using System.Reflection;
using Contracts.Diagnostics.Support;
using Serilog;

namespace Contracts.Abstractions;

/// <summary>
/// What a category logger provider takes from a common logger: its memory store, its console and
/// the file and database its sinks write to.
/// </summary>
public interface ICommonLogger
{
    MemoryLogStore InmemoryLogStore { get; }
    IConsoleLogger? LoggerWithConsole { get; }
    string? DefaultConnectionString { get; }
    string? DefaultLogFilePath { get; }
}

/// <summary>
/// Console output of a category logger.
/// </summary>
public interface IConsoleLogger
{
    void Log(Exception? exception, string messageTemplate, params object?[] propertyValues);
}

/// <summary>
/// Holds one common logger's settings and memory store; the one made last becomes
/// <see cref="Current"/>, which AppLog builds its provider from.
/// </summary>
public class LoggerCommonBase : ICommonLogger
{
    /// <summary>
    /// Console output template of the default console logger and of AddCommonLogger's console.
    /// </summary>
    public const string OutputTemplate =
        "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}";

    private static ICommonLogger? _current;

    public LoggerCommonBase(string? filePath, string? connectionString,
        Action<LoggerConfiguration?>? configureLogger)
    {
        DefaultLogFilePath = filePath;
        DefaultConnectionString = connectionString;
        // Without a callback the console logger stays null and category loggers fall back to
        // ConsoleLogger.Default.
        if (configureLogger is not null)
        {
            var config = new LoggerConfiguration();
            configureLogger(config);
            LoggerWithConsole = new ConsoleLogger(config.CreateLogger());
        }

        _current = this;
    }

    /// <summary>
    /// The common logger made last; when none was made, a plain one with no file, no database and
    /// no callback.
    /// </summary>
    public static ICommonLogger Current => _current ?? new LoggerCommonBase(null, null, null);

    public static string DefaultApplicationName { get; } =
        Assembly.GetEntryAssembly()?.GetName().Name ?? "Unknown";

    public static string DefaultEnvironmentName =>
        Environment.GetEnvironmentVariable("DOTNET_ENVIRONMENT")
        ?? Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT")
        ?? "Production";

    public static string? DefaultRemoteEndpoint =>
        Environment.GetEnvironmentVariable("NexusCore__RemoteEndpoint");

    public MemoryLogStore InmemoryLogStore { get; } = new();
    public IConsoleLogger? LoggerWithConsole { get; }
    public string? DefaultConnectionString { get; }
    public string? DefaultLogFilePath { get; }

    /// <summary>
    /// Opens an async scope whose items become the next entries' properties; null when there are
    /// no props.
    /// </summary>
    public static IDisposable? BuildScope(Dictionary<string, string>? props)
    {
        return props is null
            ? null
            : AsyncScope.Begin(props.ToDictionary(pair => pair.Key, pair => (object)pair.Value));
    }
}
