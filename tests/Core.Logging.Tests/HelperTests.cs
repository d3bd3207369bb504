/*
 * Checks the Microsoft.Extensions.Logging adapter's level mapping, SafeLogging's masking,
 * redaction and exception logging, the logging of a failed HTTP response, and the no-op exception
 * publisher. Each logging test writes into a memory store and reads its entries back, so no file
 * or database is needed.
 */
using System.Net;
using Microsoft.Extensions.Logging;
using static Core.Logging.Tests.TestSupport;

namespace Core.Logging.Tests;

public class HelperTests
{
    [Fact]
    public void Adapter_maps_each_level_onto_the_core_logger()
    {
        using var factory = new CoreLoggerFactoryAdapter(new CoreLoggerFactory(MemoryLoggerFactory(out var store)));
        var logger = factory.CreateLogger("Adapted");

        // Critical has no level of its own on the core logger and is recorded as "Error", as the
        // assertion below shows.
        logger.LogCritical(new TimeoutException("slow"), "critical");
        logger.LogTrace("trace");
        logger.LogInformation("info");

        Assert.Equal(["Error", "Trace", "Information"], store.GetEntries().Select(entry => entry.Level));
        Assert.Contains("slow", store.GetEntries()[0].Exception);
    }

    [Fact]
    public void Safe_logging_masks_redacts_and_logs_exceptions()
    {
        // The key contains "Password", so the value is masked; a key such as "Name" keeps its
        // value.
        Assert.Equal("***REDACTED***", SafeLogging.MaskSensitiveValue("UserPassword", "hunter2"));
        Assert.Equal("Bob", SafeLogging.MaskSensitiveValue("Name", "Bob"));
        // A null value and an empty one both come back as an empty string.
        Assert.Equal("", SafeLogging.MaskSensitiveValue("token", null));
        Assert.Equal("", SafeLogging.MaskSensitiveValue("token", ""));
        // Only the secret is replaced: the password up to ";" and the bearer token to the end of
        // the text.
        Assert.Equal("Host=db;Password=***REDACTED***; Authorization: Bearer ***REDACTED***",
            SafeLogging.RedactSensitiveContent("Host=db;Password=s3cret; Authorization: Bearer abc.DEF-1"));

        MemoryLoggerFactory(out var store).CreateLogger("Safe")
            .LogException(LogLevel.Warning, new IOException("disk"), "copy of {File} failed", "a.txt");

        var entry = Assert.Single(store.GetEntries());
        // The message template is filled with its argument, so "{File}" becomes "a.txt".
        Assert.Equal(("Warning", "copy of a.txt failed"), (entry.Level, entry.Message));
        Assert.Contains("disk", entry.Exception);
    }

    [Fact]
    public void Response_error_is_logged_once_with_uri_status_and_caller()
    {
        using var response = new HttpResponseMessage(HttpStatusCode.BadGateway)
        {
            RequestMessage = new HttpRequestMessage(HttpMethod.Get, "http://localhost/orders")
        };

        MemoryLoggerFactory(out var store).CreateLogger("Http").LogResponseError(response);

        var entry = Assert.Single(store.GetEntries());
        Assert.Equal("Error", entry.Level);
        // The message holds two spaces after the URI, and the caller name is the name of the
        // calling test method.
        Assert.Equal("Error with call to http://localhost/orders.  Status code=BadGateway, Reason phrase=Bad Gateway, "
            + "Caller name=Response_error_is_logged_once_with_uri_status_and_caller", entry.Message);
    }

    [Fact]
    public void No_op_publisher_discards_the_payload()
    {
        var payload = new ExceptionPayload
        {
            CorrelationId = "c", ApplicationName = "a", Message = "m", UtcTimestamp = DateTime.UtcNow
        };

        // The task comes back already completed, so nothing needs to be awaited.
        Assert.True(new NoOpExceptionQueuePublisher().PublishAsync(payload).IsCompletedSuccessfully);
    }
}
