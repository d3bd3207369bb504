/*
 * Creates ICoreLogger instances by asking the wrapped ILoggerFactory for a logger and wrapping it
 * in a new CoreLogger on each call.
 */
using Microsoft.Extensions.Logging;

namespace Core.Logging;

public sealed class CoreLoggerFactory : ICoreLoggerFactory
{
    private readonly ILoggerFactory _inner;

    public CoreLoggerFactory(ILoggerFactory inner)
    {
        _inner = inner;
    }

    public ICoreLogger CreateLogger(string categoryName)
    {
        return new CoreLogger(_inner.CreateLogger(categoryName));
    }

    public ICoreLogger CreateLogger<T>()
    {
        return new CoreLogger(_inner.CreateLogger<T>());
    }
}
