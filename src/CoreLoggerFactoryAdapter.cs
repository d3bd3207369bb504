/*
 * Works in the opposite direction to CoreLoggerFactory: code expecting an ILoggerFactory gets
 * ILoggers that forward each entry to an ICoreLogger from the wrapped factory. Only the formatted
 * message, the level and, for errors, the exception reach the core logger; event ids, structured
 * state and caller scopes are dropped.
 */
using Microsoft.Extensions.Logging;

namespace Core.Logging;

/// <summary>
/// Adapts the application-owned <see cref="ICoreLoggerFactory"/> into the Microsoft.Extensions.Logging abstraction.
/// </summary>
public sealed class CoreLoggerFactoryAdapter : ILoggerFactory
{
    private readonly ICoreLoggerFactory _inner;

    public CoreLoggerFactoryAdapter(ICoreLoggerFactory inner)
    {
        _inner = inner;
    }

    public ILogger CreateLogger(string categoryName)
        => new LoggerAdapter(_inner.CreateLogger(categoryName));

    public void AddProvider(ILoggerProvider provider)
    {
        // Provider registration is intentionally ignored by this transport adapter.
    }

    public void Dispose()
    {
        // The wrapped factory is not disposed here.
        GC.SuppressFinalize(this);
    }

    private sealed class LoggerAdapter : ILogger
    {
        private readonly ICoreLogger _inner;

        internal LoggerAdapter(ICoreLogger inner)
        {
            _inner = inner;
        }

        /// <summary>
        /// Returning null means scopes opened by callers carry no values into the core logger.
        /// </summary>
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull
            => null;

        /// <summary>
        /// Every level except None reports enabled, Trace and Debug included.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel)
            => logLevel != LogLevel.None;

        public void Log<TState>(
            LogLevel logLevel,
            EventId eventId,
            TState state,
            Exception? exception,
            Func<TState, Exception?, string> formatter)
        {
            // Without a formatter no message can be built, so the entry is dropped.
            if (formatter is null)
                return;

            var message = formatter(state, exception) ?? string.Empty;

            // LogLevel.None and any value outside the named cases match no case and are discarded.
            switch (logLevel)
            {
                // Critical has no core counterpart and is written as an error with its exception.
                case LogLevel.Error:
                case LogLevel.Critical:
                    _inner.Error(message, exception);
                    break;

                case LogLevel.Warning:
                    // Warning, Information, Debug and Trace entries drop the exception, since
                    // those methods take none.
                    _inner.Warn(message);
                    break;

                case LogLevel.Information:
                    _inner.Info(message);
                    break;

                case LogLevel.Debug:
                    _inner.Debug(message);
                    break;

                case LogLevel.Trace:
                    _inner.Trace(message);
                    break;
            }
        }
    }
}
