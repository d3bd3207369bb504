namespace Core.Logging;

/// <summary>
/// Payload sent to the message queue when an exception occurs.
/// Contains diagnostic information about the failure.
/// </summary>
public sealed class ExceptionPayload
{
    /// <summary>
    /// Unique correlation ID for this request.
    /// </summary>
    public required string CorrelationId { get; init; }
    
    /// <summary>
    /// Tenant ID for multi-tenant resolution, if available.
    /// </summary>
    public int? TenantId { get; init; }
    
    /// <summary>
    /// Name of the application where the exception occurred.
    /// </summary>
    public required string ApplicationName { get; init; }
    
    /// <summary>
    /// Exception message.
    /// </summary>
    public required string Message { get; init; }
    
    /// <summary>
    /// Exception stack trace (can be null if not captured).
    /// </summary>
    public string? StackTrace { get; init; }
    
    /// <summary>
    /// UTC timestamp of when the exception occurred.
    /// </summary>
    public required DateTime UtcTimestamp { get; init; }
    
    /// <summary>
    /// HTTP request path (optional, if available).
    /// </summary>
    public string? RequestPath { get; init; }
    
    /// <summary>
    /// User ID from the request (optional, if available).
    /// </summary>
    public string? UserId { get; init; }
    
    /// <summary>
    /// Exception type name (for easy categorization).
    /// </summary>
    public string? ExceptionType { get; init; }
}
