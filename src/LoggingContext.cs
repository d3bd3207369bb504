namespace Core.Logging;

/// <summary>
/// Ambient async-local context for logging enrichment.
/// </summary>
public static class LoggingContext
{
    /// <summary>
    /// Each holder flows with the async execution context, so values set in one request do not leak
    /// into concurrent requests running on other flows.
    /// </summary>
    private static readonly AsyncLocal<string?> CorrelationIdHolder = new();
    /// <summary>
    /// Numeric tenant ID kept apart from the string TenantUid; the two are independent and set
    /// separately.
    /// </summary>
    private static readonly AsyncLocal<int?> TenantIdHolder = new();
    private static readonly AsyncLocal<string?> TenantUidHolder = new();
    private static readonly AsyncLocal<string?> UserUidHolder = new();
    private static readonly AsyncLocal<string?> RequestIdHolder = new();
    private static readonly AsyncLocal<string?> ProductAreaHolder = new();
    private static readonly AsyncLocal<string?> SubsystemHolder = new();
    private static readonly AsyncLocal<string?> RouteHolder = new();
    private static readonly AsyncLocal<string?> HttpMethodHolder = new();
    /// <summary>
    /// Nullable so "not yet known" differs from a real status code; StatusCodeEnricher only emits
    /// when a value is present.
    /// </summary>
    private static readonly AsyncLocal<int?> StatusCodeHolder = new();

    /// <summary>Get or set the correlation ID for this request.</summary>
    public static string? CorrelationId
    {
        get => CorrelationIdHolder.Value;
        set => CorrelationIdHolder.Value = value;
    }

    /// <summary>Get or set the tenant ID for this request.</summary>
    public static int? TenantId
    {
        get => TenantIdHolder.Value;
        set => TenantIdHolder.Value = value;
    }

    /// <summary>Get or set the unique request ID.</summary>
    public static string? RequestId
    {
        get => RequestIdHolder.Value;
        set => RequestIdHolder.Value = value;
    }

    /// <summary>Get or set the product/app area.</summary>
    public static string? ProductArea
    {
        get => ProductAreaHolder.Value;
        set => ProductAreaHolder.Value = value;
    }

    /// <summary>Get or set the tenant UID (opaque identifier).</summary>
    public static string? TenantUid
    {
        get => TenantUidHolder.Value;
        set => TenantUidHolder.Value = value;
    }

    /// <summary>Get or set the user UID.</summary>
    public static string? UserUid
    {
        get => UserUidHolder.Value;
        set => UserUidHolder.Value = value;
    }

    /// <summary>
    /// Get or set the subsystem identifier.
    /// </summary>
    public static string? Subsystem
    {
        get => SubsystemHolder.Value;
        set => SubsystemHolder.Value = value;
    }

    /// <summary>Get or set the HTTP route template (e.g., /api/upload-template/{id}).</summary>
    public static string? Route
    {
        get => RouteHolder.Value;
        set => RouteHolder.Value = value;
    }

    /// <summary>Get or set the HTTP request method (GET, POST, PUT, DELETE, etc.).</summary>
    public static string? HttpMethod
    {
        get => HttpMethodHolder.Value;
        set => HttpMethodHolder.Value = value;
    }

    /// <summary>Get or set the HTTP response status code.</summary>
    public static int? StatusCode
    {
        get => StatusCodeHolder.Value;
        set => StatusCodeHolder.Value = value;
    }

    /// <summary>Set all context values for a request.</summary>
    public static void SetContext(string correlationId, int? tenantId = null, string? requestId = null, string? productArea = null)
    {
        CorrelationIdHolder.Value = correlationId;
        TenantIdHolder.Value = tenantId;
        // With no request ID given, the correlation ID doubles as the request ID, so request_id is
        // still populated on every log event.
        RequestIdHolder.Value = requestId ?? correlationId;
        ProductAreaHolder.Value = productArea;
    }

    /// <summary>Clear all context values.</summary>
    public static void Clear()
    {
        CorrelationIdHolder.Value = null;
        TenantIdHolder.Value = null;
        TenantUidHolder.Value = null;
        UserUidHolder.Value = null;
        RequestIdHolder.Value = null;
        ProductAreaHolder.Value = null;
        SubsystemHolder.Value = null;
        RouteHolder.Value = null;
        HttpMethodHolder.Value = null;
        StatusCodeHolder.Value = null;
    }
}
