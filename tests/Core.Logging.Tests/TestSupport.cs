using Contracts.Abstractions;
using Microsoft.Extensions.Logging;
using Npgsql;
using Serilog.Core;
using Serilog.Events;

// AppLog and CommonLogger.Current are process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Core.Logging.Tests;

/// <summary>
/// The test database (CORE_LOGGING_TEST_PG, set by test.sh) and waiting for background writes.
/// </summary>
internal static class TestSupport
{
    public static string ConnectionString => Environment.GetEnvironmentVariable("CORE_LOGGING_TEST_PG")
        ?? throw new InvalidOperationException("CORE_LOGGING_TEST_PG is not set; run ./test.sh");

    public static async Task<List<object?[]>> QueryAsync(string sql, string? connectionString = null)
    {
        await using var connection = new NpgsqlConnection(connectionString ?? ConnectionString);
        await connection.OpenAsync();
        await using var command = new NpgsqlCommand(sql, connection);
        await using var reader = await command.ExecuteReaderAsync();
        var rows = new List<object?[]>();
        while (await reader.ReadAsync())
        {
            var row = new object?[reader.FieldCount];
            for (var i = 0; i < row.Length; i++)
                row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
            rows.Add(row);
        }

        return rows;
    }

    /// <summary>
    /// Reads until done says yes or five seconds have passed, and returns the last reading. Until
    /// then a database error, such as a table the first background write has yet to make, is retried.
    /// </summary>
    public static async Task<T> EventuallyAsync<T>(Func<Task<T>> read, Func<T, bool> done)
    {
        for (var attempt = 0; ; attempt++)
        {
            try
            {
                var value = await read();
                if (done(value) || attempt == 50)
                    return value;
            }
            catch (PostgresException) when (attempt < 50)
            {
            }

            await Task.Delay(100);
        }
    }

    public static Task<string[]> ReadLinesAsync(string path, int count) => EventuallyAsync(
        () => Task.FromResult(File.Exists(path) ? File.ReadAllLines(path) : []), lines => lines.Length >= count);

    /// <summary>
    /// A logger factory over the library's own provider, writing to a common logger's memory store.
    /// </summary>
    public static ILoggerFactory MemoryLoggerFactory(out MemoryLogStore store)
    {
        var commonLogger = new CommonLogger();
        store = commonLogger.InmemoryLogStore;
        return new LoggerFactory([new CategoryLoggerProvider(commonLogger, "Tests", "Test", null, null)]);
    }
}

/// <summary>
/// Keeps every Serilog event it receives.
/// </summary>
internal sealed class CapturingSink : ILogEventSink
{
    public List<LogEvent> Events { get; } = [];

    public void Emit(LogEvent logEvent) => Events.Add(logEvent);
}
