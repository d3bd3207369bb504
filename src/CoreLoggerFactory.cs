using Microsoft.Extensions.Logging;

namespace Core.Logging;

/// <summary>
/// Wraps each standard logger in a CoreLogger so callers only see ICoreLogger; every call creates a
/// new wrapper.
/// </summary>
public sealed class CoreLoggerFactory : ICoreLoggerFactory
{
    private readonly ILoggerFactory _inner;

    public CoreLoggerFactory(ILoggerFactory inner)
    {
        _inner = inner;
    }

    public ICoreLogger CreateLogger(string categoryName)
    {
        var msLogger = _inner.CreateLogger(categoryName);
        return new CoreLogger(msLogger);
    }

    public ICoreLogger CreateLogger<T>()
    {
        var msLogger = _inner.CreateLogger<T>();
        return new CoreLogger(msLogger);
    }
}
