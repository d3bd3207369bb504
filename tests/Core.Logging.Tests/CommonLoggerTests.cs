/*
 * Checks that AppLog entries reach the common logger's memory store, its file and the logs table,
 * that a container-built core logger carries the ambient LoggingContext and a context object's
 * properties, and that the composite sink still writes its file when the database sink throws.
 * File and database writes run in the background, so those checks pass the count of lines or rows
 * they expect, while the memory store is read directly.
 */
using Contracts.Abstractions;
using Core.Contracts;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using static Core.Logging.Tests.TestSupport;

namespace Core.Logging.Tests;

public class CommonLoggerTests
{
    /// <summary>
    /// Each call gives a new folder under the temp path, so every test gets its own file and the
    /// sink's folder creation is exercised.
    /// </summary>
    private static string TempFile() => Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "app.log");

    [Fact]
    public async Task AppLog_writes_each_entry_to_memory_file_and_database()
    {
        var file = TempFile();
        // A Tokyo session time zone shows that the stored UTC timestamp is not shifted, which the
        // range check below confirms.
        var tokyo = new NpgsqlConnectionStringBuilder(ConnectionString) { Timezone = "Asia/Tokyo" };
        var commonLogger = new CommonLogger(file, tokyo.ConnectionString);

        AppLog.Info("Orders", "placed", props: new Dictionary<string, string> { ["OrderId"] = "42" });
        AppLog.Error("Orders", "failed", new InvalidOperationException("boom"));

        // Entries come back oldest first, so the Information entry is checked before the Error
        // one.
        Assert.Collection(commonLogger.InmemoryLogStore.GetEntries(),
            placed =>
            {
                Assert.Equal(("Orders", "Information", "placed"), (placed.Topic, placed.Level, placed.Message));
                Assert.Equal("42", Assert.Single(placed.Properties!).Value);
            },
            failed =>
            {
                Assert.Equal("Error", failed.Level);
                Assert.Contains("boom", failed.Exception);
            });
        var lines = await ReadLinesAsync(file, 2);
        Assert.Contains(lines, line => line.Contains("[Information] [Orders] placed"));
        Assert.Contains(lines, line => line.Contains("[Error] [Orders] failed System.InvalidOperationException: boom"));
        // Sorting by message descending puts "placed" before "failed", so rows[0] is the
        // Information row and rows[1] the Error row; source_context holds each entry's topic.
        var rows = await EventuallyAsync(() => QueryAsync(
                "SELECT level, message, properties->>'OrderId', exception, timestamp FROM logs WHERE source_context = 'Orders' ORDER BY message DESC"),
            found => found.Count == 2);
        // The first four columns only; the exception column is null because Info was given no
        // exception.
        Assert.Equal(new object?[] { "Information", "placed", "42", null }, rows[0][..4]);
        Assert.InRange((DateTime)rows[0][4]!, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);
        Assert.Contains("boom", (string)rows[1][3]!);
    }

    [Fact]
    public async Task Container_core_logger_carries_logging_context_and_context_object()
    {
        var file = TempFile();
        // Set before the container is built and cleared afterwards, so later tests do not pick up
        // this file.
        Environment.SetEnvironmentVariable("NexusCore__FilePath", file);
        var services = new ServiceCollection();
        services.AddCommonLogger();
        services.AddCoreLogging();
        using var provider = services.BuildServiceProvider();
        LoggingContext.SetContext("corr-9");

        var logger = provider.GetRequiredService<ICoreLoggerFactory>().CreateLogger("Billing");
        logger.Warn("late", new { InvoiceId = 7 });
        // A string has an indexer, which is not read as a property.
        logger.Info("noted", "text");

        LoggingContext.Clear();
        Environment.SetEnvironmentVariable("NexusCore__FilePath", null);
        var entries = provider.GetRequiredService<ICommonLogger>().InmemoryLogStore.GetEntries();
        var entry = entries[0];
        Assert.Equal(("Billing", "Warning"), (entry.Topic, entry.Level));
        Assert.Equal("corr-9", entry.Properties!["correlation_id"]);
        Assert.Equal("7", entry.Properties["InvoiceId"]);
        // "4" is the length of "text": the string's Length property becomes a property, and its
        // value is stored as text.
        Assert.Equal("4", entries[1].Properties!["Length"]);
        // The line ends with the message because a warning without an exception adds nothing after
        // it.
        Assert.Contains(await ReadLinesAsync(file, 2), line => line.EndsWith("[Warning] [Billing] late"));
    }

    [Fact]
    public async Task Composite_sink_writes_every_sink_when_one_fails()
    {
        var file = TempFile();
        // The database does not exist, so the PostgreSql sink fails while the text sink after it
        // must still write.
        var unreachable = new NpgsqlConnectionStringBuilder(ConnectionString) { Database = "no_such_database" };
        var sink = new CompositeDiagnosticsSink(
            [new PostgreSqlDiagnosticsSink(unreachable.ConnectionString), new TextFileDiagnosticsSink(file)]);

        await Assert.ThrowsAsync<PostgresException>(() => sink.WriteAsync(
            new AppDiagnosticsLogEvent { Level = "Information", Topic = "Composite", Message = "kept" }, default));

        Assert.EndsWith("[Information] [Composite] kept", Assert.Single(File.ReadAllLines(file)));
    }
}
