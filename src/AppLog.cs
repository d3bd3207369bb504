/*
 * Gives static code named loggers and one-call Info, Warn and Error helpers. A logger comes from
 * ExternalFactory when it is set; otherwise a CategoryLoggerProvider is built on first use from
 * CommonLogger defaults, kept for later calls, and caches one logger per topic.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Core.Logging;

public static class AppLog
{
    internal static ILoggerFactory? ExternalFactory;

    private static CategoryLoggerProvider? _provider;

    /// <summary>
    /// Each call checks ExternalFactory again, so setting or clearing it changes which loggers
    /// later calls get.
    /// </summary>
    public static ILogger For(string topic, object? sender = null)
    {
        if (ExternalFactory is not null) return ExternalFactory.CreateLogger(topic);
        EnsureProvider();
        return _provider!.CreateLogger(topic);
    }

    public static void Info(string topic, string message, object? sender = null,
        Dictionary<string, string>? props = null)
    {
        var logger = For(topic, sender);
        // The props scope stays open until the method returns, so it wraps only this one entry.
        using var scope = CommonLogger.BuildScope(props);
        logger.LogInformation(message);
    }

    public static void Warn(string topic, string message, object? sender = null,
        Dictionary<string, string>? props = null)
    {
        var logger = For(topic, sender);
        using var scope = CommonLogger.BuildScope(props);
        logger.LogWarning(message);
    }

    public static void Error(string topic, string message, Exception? ex = null, object? sender = null,
        Dictionary<string, string>? props = null)
    {
        var logger = For(topic, sender);
        using var scope = CommonLogger.BuildScope(props);
        logger.LogError(ex, message);
    }

    private static void EnsureProvider()
    {
        if (_provider is not null) return;
        var commonLogger = CommonLogger.Current;
        var app = CommonLogger.DefaultApplicationName;
        var env = CommonLogger.DefaultEnvironmentName;
        string? dev = null, remote = null;
        // Device name and remote endpoint are passed only on mobile; elsewhere both stay null.
        if (AppEnvironment.IsMobile)
        {
            dev = AppEnvironment.DeviceName;
            remote = CommonLogger.DefaultRemoteEndpoint;
        }

        _provider = new CategoryLoggerProvider(commonLogger, app, env, dev, remote);
    }
}
