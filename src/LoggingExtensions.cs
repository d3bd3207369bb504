/*
 * Writes one error-level entry for a failed HTTP response, recording the request URI, status code,
 * reason phrase and the calling member's name.
 */
using Microsoft.Extensions.Logging;
using System.Net;
using System.Runtime.CompilerServices;
using static System.Net.HttpStatusCode;

namespace Core.Logging;

public static class LoggingExtensions
{
    /// <summary>
    /// callerName is filled by the compiler unless passed; the URI logs as null when the response
    /// has no request message.
    /// </summary>
    public static void LogResponseError(this ILogger logger, HttpResponseMessage response, [CallerMemberName] string callerName = "")
    {
        logger.LogError("Error with call to {RequestMessageRequestUri}.  Status code={ResponseStatusCode}, Reason phrase={ResponseReasonPhrase}, Caller name={CallerName}",
            response.RequestMessage?.RequestUri,
            response.StatusCode,
            response.ReasonPhrase,
            callerName
        );
    }
}
