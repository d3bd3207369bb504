namespace Core.Logging;

/// <summary>
/// Hands out <see cref="ICoreLogger"/> instances by category.
/// </summary>
public interface ICoreLoggerFactory
{
    ICoreLogger CreateLogger(string categoryName);
    ICoreLogger CreateLogger<T>();
}
