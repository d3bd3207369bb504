using Microsoft.Extensions.Logging;
using System.Text.RegularExpressions;

namespace Core.Logging;

/// <summary>
/// Safe logging utilities that automatically mask sensitive data.
/// </summary>
public static class SafeLogging
{
    private static readonly string MaskedValue = "***REDACTED***";

    /// <summary>
    /// Matched as case-insensitive substrings of the key, so short entries such as "pin" or "auth"
    /// also mask keys that merely contain them.
    /// </summary>
    private static readonly string[] SensitiveKeys =
    {
        "password", "passwd", "pwd", "secret", "token", "apikey", "api_key",
        "authorization", "auth", "cookie", "credential", "creditcard", "credit_card",
        "ssn", "accountnumber", "account_number", "cvv", "pin"
    };
    
    /// <summary>
    /// Masks sensitive values based on the key name.
    /// </summary>
    public static string MaskSensitiveValue(string key, string? value)
    {
        // Null returns an empty string and empty returns itself; neither is masked.
        if (string.IsNullOrEmpty(value))
            return value ?? string.Empty;
        
        ReadOnlySpan<char> keySpan = key.AsSpan();
        
        // Check if key contains any sensitive patterns
        foreach (var sensitiveKey in SensitiveKeys)
        {
            // First match masks; e.g. key "UserPassword" returns the masked value.
            if (keySpan.Contains(sensitiveKey.AsSpan(), StringComparison.OrdinalIgnoreCase))
                return MaskedValue;
        }
        
        return value;
    }
    
    /// <summary>
    /// Redacts sensitive patterns from error messages/exceptions.
    /// </summary>
    public static string RedactSensitiveContent(string? content)
    {
        if (string.IsNullOrEmpty(content))
            return content ?? string.Empty;
        
        // Redact common sensitive patterns
        content = Regex.Replace(content, @"(Password|Pwd|Secret|Token|ApiKey)\s*[=:]\s*[^;\s""']+", 
            "$1=***REDACTED***", 
            RegexOptions.IgnoreCase);
        
        // Masks bearer tokens made of letters, digits, dash, underscore and dot.
        content = Regex.Replace(content, @"Bearer\s+[A-Za-z0-9\-_.]+", 
            "Bearer ***REDACTED***", 
            RegexOptions.IgnoreCase);
        
        return content;
    }
    
    /// <summary>
    /// Logs an exception at the given level.
    /// </summary>
    public static void LogException(this ILogger logger, LogLevel level, Exception exception, string messageTemplate, params object[] propertyValues)
    {
        // Logs as given; no masking is applied to the message or the values.
        logger.Log(level, exception, messageTemplate, propertyValues);
    }
}
