using System.Text.Json;
using Core.Contracts;
using Core.Logging;
using Npgsql;

namespace Contracts.Abstractions;

/// <summary>
/// Writes each entry as a row of the "logs" table, which PostgresLoggingSink's own setup creates
/// before the first row. A blank connection string writes nothing.
/// </summary>
public sealed class PostgreSqlDiagnosticsSink : IDiagnosticsSink, IDisposable
{
    private const string InsertSql = @"
        INSERT INTO logs
        (timestamp, level, message, message_template, exception, source_context,
         application_name, machine_name, environment_name, properties)
        VALUES
        (@timestamp, @level, @message, @message_template, @exception, @source_context,
         @application_name, @machine_name, @environment_name, @properties::jsonb)";

    private readonly string? _connectionString;
    private readonly PostgresLoggingSink? _tableSetup;
    private readonly SemaphoreSlim _tableGate = new(1, 1);
    private bool _tableReady;

    public PostgreSqlDiagnosticsSink(string? connectionString)
    {
        _connectionString = connectionString;
        if (!string.IsNullOrWhiteSpace(connectionString))
            _tableSetup = new PostgresLoggingSink(connectionString);
    }

    public string Name => "PostgreSql";

    public async Task WriteAsync(ILogEvent logEvent, CancellationToken cancellationToken)
    {
        if (_tableSetup is null)
            return;

        // Entries are written in the background, so the first ones may arrive together; the gate
        // lets only one of them create the table.
        await _tableGate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            _tableReady = _tableReady || _tableSetup.EnsureTableExists();
        }
        finally
        {
            _tableGate.Release();
        }

        await using var connection = new NpgsqlConnection(_connectionString);
        await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var command = new NpgsqlCommand(InsertSql, connection);
        // A plain timestamp, so the session time zone does not shift the UTC time.
        command.Parameters.AddWithValue("timestamp", DateTime.SpecifyKind(logEvent.TimestampUtc, DateTimeKind.Unspecified));
        command.Parameters.AddWithValue("level", logEvent.Level);
        command.Parameters.AddWithValue("message", logEvent.Message);
        command.Parameters.AddWithValue("message_template", logEvent.MessageTemplate);
        command.Parameters.AddWithValue("exception", (object?)logEvent.Exception ?? DBNull.Value);
        command.Parameters.AddWithValue("source_context", (object?)logEvent.Topic ?? DBNull.Value);
        command.Parameters.AddWithValue("application_name", (object?)logEvent.ApplicationName ?? DBNull.Value);
        command.Parameters.AddWithValue("machine_name", (object?)logEvent.DeviceName ?? DBNull.Value);
        command.Parameters.AddWithValue("environment_name", (object?)logEvent.EnvironmentName ?? DBNull.Value);
        command.Parameters.AddWithValue("properties", logEvent.Properties is null
            ? DBNull.Value
            : (object)JsonSerializer.Serialize(logEvent.Properties!, CoreLoggingJsonContext.Default.DictionaryStringString));
        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    public void Dispose() => _tableGate.Dispose();
}
