namespace Core.Logging;

/// <summary>
/// Application-owned logger; each call carries the ambient LoggingContext and an optional context
/// object's properties.
/// </summary>
public interface ICoreLogger
{
    void Info(string message, object? context = null);
    void Warn(string message, object? context = null);
    void Error(string message, Exception? exception = null, object? context = null);
    void Debug(string message, object? context = null);
    void Trace(string message, object? context = null);
}
