/*
 * Builds and caches the CategoryLogger instances handed out through a logger factory or AppLog.
 * The constructor takes the console and in-memory outputs from the common logger and combines a
 * text-file sink and a PostgreSQL sink into one composite that every logger shares.
 */
using System.Collections.Concurrent;
using Contracts.Abstractions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Core.Logging;

internal sealed class CategoryLoggerProvider : ILoggerProvider
{
    private readonly string _app;
    private readonly string? _dev;
    private readonly string _env;
    private readonly MemoryLogStore? _inmem;
    private readonly IConsoleLogger? _console;
    private readonly InMemoryDiagnosticsSink _inMemorySink = new();

    /// <summary>
    /// Ordinal keys: names differing only in case get separate loggers.
    /// </summary>
    private readonly ConcurrentDictionary<string, ILogger> _loggers =
        new(StringComparer.Ordinal);

    private readonly PostgreSqlDiagnosticsSink? _postgreSqlSink;
    private readonly TextFileDiagnosticsSink? _textFileSink;

    private IDiagnosticsSink? _sink;

    public CategoryLoggerProvider(ICommonLogger commonLogger, string app, string env, string? dev, string? remote)
    {
        _app = app;
        _env = env;
        _dev = dev;
        _inmem = commonLogger.InmemoryLogStore;
        _console = commonLogger.LoggerWithConsole;
        _postgreSqlSink = new PostgreSqlDiagnosticsSink(commonLogger.DefaultConnectionString);
        _textFileSink = new TextFileDiagnosticsSink(commonLogger.DefaultLogFilePath);
        _sink = new CompositeDiagnosticsSink([_textFileSink, _postgreSqlSink]);
    }

    public ILogger CreateLogger(string categoryName)
    {
        // GetOrAdd may run the factory more than once under contention, but one stored logger is
        // returned per name.
        return _loggers.GetOrAdd(categoryName,
            _ => new CategoryLogger(categoryName, _app, _env, _dev, _inmem, _console, _sink));
    }

    /// <summary>
    /// Disposes the composite, then each sink directly, then empties the cache.
    /// </summary>
    public void Dispose()
    {
        (_sink as IDisposable)?.Dispose();
        _inMemorySink.Dispose();
        _textFileSink.Dispose();
        _postgreSqlSink.Dispose();
        _loggers.Clear();
    }
}
