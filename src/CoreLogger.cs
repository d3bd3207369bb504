/*
 * Wraps a Microsoft.Extensions.Logging logger behind ICoreLogger and tags each entry with ambient
 * request context. Every level method builds a fresh dictionary through EnrichScope, opens it as a
 * logging scope, writes one entry and disposes the scope. EnrichScope reads the ambient values
 * from LoggingContext first, then layers the caller's context object on top.
 */
using Microsoft.Extensions.Logging;
using System.Diagnostics.CodeAnalysis;

namespace Core.Logging;

public sealed class CoreLogger : ICoreLogger
{
    private readonly ILogger _inner;

    public CoreLogger(ILogger inner)
    {
        _inner = inner;
    }

    public void Info(string message, object? context = null)
    {
        // Disposing the scope right after the single call keeps these keys from attaching to later
        // entries written through the same logger.
        using (_inner.BeginScope(EnrichScope(context)))
        {
            _inner.LogInformation(message);
        }
    }

    public void Warn(string message, object? context = null)
    {
        using (_inner.BeginScope(EnrichScope(context)))
        {
            _inner.LogWarning(message);
        }
    }

    public void Error(string message, Exception? exception = null, object? context = null)
    {
        using (_inner.BeginScope(EnrichScope(context)))
        {
            // The exception overload is used only when an exception is supplied, so null is never
            // passed down.
            if (exception != null)
                _inner.LogError(exception, message);
            else
                _inner.LogError(message);
        }
    }

    public void Debug(string message, object? context = null)
    {
        using (_inner.BeginScope(EnrichScope(context)))
        {
            _inner.LogDebug(message);
        }
    }

    public void Trace(string message, object? context = null)
    {
        using (_inner.BeginScope(EnrichScope(context)))
        {
            _inner.LogTrace(message);
        }
    }

    /// <summary>
    /// Unset LoggingContext values are skipped rather than written as empty keys; for example, with
    /// only CorrelationId and Route set, the scope holds just correlation_id and route, plus any
    /// context properties.
    /// </summary>
    [UnconditionalSuppressMessage(
        "Trimming",
        "IL2075",
        Justification = "Core logger accepts anonymous diagnostic context objects by design; values are used only for best-effort log enrichment.")]
    private static Dictionary<string, object?> EnrichScope(object? context)
    {
        var scope = new Dictionary<string, object?>();

        if (!string.IsNullOrEmpty(LoggingContext.CorrelationId))
            scope["correlation_id"] = LoggingContext.CorrelationId;

        if (!string.IsNullOrEmpty(LoggingContext.TenantUid))
            scope["tenant_uid"] = LoggingContext.TenantUid;

        if (!string.IsNullOrEmpty(LoggingContext.ProductArea))
            scope["product_area"] = LoggingContext.ProductArea;

        if (!string.IsNullOrEmpty(LoggingContext.UserUid))
            scope["user_uid"] = LoggingContext.UserUid;

        if (!string.IsNullOrEmpty(LoggingContext.Subsystem))
            scope["subsystem"] = LoggingContext.Subsystem;

        if (!string.IsNullOrEmpty(LoggingContext.Route))
            scope["route"] = LoggingContext.Route;

        if (!string.IsNullOrEmpty(LoggingContext.HttpMethod))
            scope["http_method"] = LoggingContext.HttpMethod;

        // StatusCode is nullable, so a zero code is still written while an absent one is not.
        if (LoggingContext.StatusCode.HasValue)
            scope["status_code"] = LoggingContext.StatusCode.Value;

        if (context != null)
        {
            // Public instance properties of the context object, indexers aside, become scope keys; a
            // property named like a context key, such as route, overwrites that key.
            var properties = context.GetType().GetProperties().Where(prop => prop.GetIndexParameters().Length == 0);

            foreach (var prop in properties)
            {
                // Values are read by reflection on each call and may be null; an exception thrown
                // by a getter propagates out of the logging call.
                var value = prop.GetValue(context);
                scope[prop.Name] = value;
            }
        }

        return scope;
    }
}
