using Microsoft.Extensions.Logging;
using Core.Contracts;
using Npgsql;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting;
using System.Net.Http.Json;
using System.Text.RegularExpressions;

namespace Core.Logging;

/// <summary>
/// Serilog sink that writes logs to PostgreSQL database.
/// Stores logs in a table with standardized schema across all projects.
/// </summary>
public class PostgresLoggingSink : ILogEventSink
{
    /// <summary>
    /// Table names are spliced into SQL text rather than bound as parameters, so only letters,
    /// digits, underscores and dots are accepted, and the first character cannot be a digit or dot.
    /// </summary>
    private static readonly Regex TableNamePattern = new(@"^[A-Za-z_][A-Za-z0-9_.]*$");

    private readonly string _connectionString;
    private readonly IFormatProvider? _formatProvider;
    private readonly string _tableName;
    /// <summary>
    /// Set once making the table succeeded; not synchronized, so concurrent first writes
    /// may each run the idempotent CREATE IF NOT EXISTS.
    /// </summary>
    private bool _tableInitialized;

    public PostgresLoggingSink(
        string connectionString,
        string tableName = "logs",
        IFormatProvider? formatProvider = null)
    {
        // A null connection string fails at construction; a bad table name only surfaces later, on
        // each Emit.
        _connectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
        _formatProvider = formatProvider;
        _tableName = tableName;
    }

    public void Emit(LogEvent logEvent)
    {
        try
        {
            // Checked on every event; an invalid name drops the event with a stderr note instead
            // of throwing into the logging pipeline.
            if (string.IsNullOrEmpty(_tableName) || !TableNamePattern.IsMatch(_tableName))
            {
                Console.Error.WriteLine("[Serilog PostgreSQL Sink] Failed to write log: invalid table name");
                return;
            }

            // Ensure table exists on first write
            if (!_tableInitialized)
            {
                // EnsureTableExists swallows its own errors, so the flag is set only once creation
                // succeeded; after a failure the next event tries again.
                _tableInitialized = EnsureTableExists();
            }

            // A new connection per event; Npgsql connection pooling keeps this from opening a
            // physical connection each time.
            using var connection = new NpgsqlConnection(_connectionString);
            connection.Open();

            var sql = $@"
                INSERT INTO {_tableName} 
                (timestamp, level, message, message_template, exception, source_context, 
                 correlation_id, request_id, trace_id, span_id, user_id, tenant_id, 
                 application_name, machine_name, environment_name, properties)
                VALUES 
                (@timestamp, @level, @message, @message_template, @exception, @source_context,
                 @correlation_id, @request_id, @trace_id, @span_id, @user_id, @tenant_id,
                 @application_name, @machine_name, @environment_name, @properties::jsonb)";

            using var command = new NpgsqlCommand(sql, connection);
            
            // Standard fields; the UTC time goes in as a plain timestamp, so the session time zone
            // does not shift it.
            command.Parameters.AddWithValue("timestamp", DateTime.SpecifyKind(logEvent.Timestamp.UtcDateTime, DateTimeKind.Unspecified));
            // Level is stored as its enum name, for example "Warning", which fits the VARCHAR(20)
            // column.
            command.Parameters.AddWithValue("level", logEvent.Level.ToString());
            command.Parameters.AddWithValue("message", logEvent.RenderMessage(_formatProvider));
            command.Parameters.AddWithValue("message_template", logEvent.MessageTemplate.Text);
            // Cast to object so the null-coalesce can yield DBNull, which Npgsql writes as SQL
            // NULL.
            command.Parameters.AddWithValue("exception", logEvent.Exception?.ToString() ?? (object)DBNull.Value);
            command.Parameters.AddWithValue("source_context", GetPropertyValue(logEvent, "SourceContext"));
            
            // Request context
            command.Parameters.AddWithValue("correlation_id", GetPropertyValue(logEvent, "CorrelationId"));
            command.Parameters.AddWithValue("request_id", GetPropertyValue(logEvent, "RequestId"));
            command.Parameters.AddWithValue("trace_id", GetPropertyValue(logEvent, "TraceId"));
            command.Parameters.AddWithValue("span_id", GetPropertyValue(logEvent, "SpanId"));
            command.Parameters.AddWithValue("user_id", GetPropertyValue(logEvent, "UserId"));
            // TenantId is enriched as an int, so GetPropertyValue returns a boxed int here while
            // the column is VARCHAR.
            command.Parameters.AddWithValue("tenant_id", GetPropertyValue(logEvent, "TenantId"));
            
            // Application context
            command.Parameters.AddWithValue("application_name", GetPropertyValue(logEvent, "ApplicationName"));
            command.Parameters.AddWithValue("machine_name", GetPropertyValue(logEvent, "MachineName"));
            command.Parameters.AddWithValue("environment_name", GetPropertyValue(logEvent, "EnvironmentName"));
            
            // All properties as JSON
            var propertiesJson = SerializeProperties(logEvent.Properties);
            // The text is cast to jsonb in the SQL, so it must be valid JSON; serialization
            // guarantees that.
            command.Parameters.AddWithValue("properties", propertiesJson);

            // Any failure, including a value longer than its column, is caught below and reported
            // on stderr; the event is lost.
            command.ExecuteNonQuery();
        }
        catch (Exception ex)
        {
            // Log to stderr to avoid infinite recursion
            Console.Error.WriteLine($"[Serilog PostgreSQL Sink] Failed to write log: {ex.Message}");
        }
    }

    /// <summary>
    /// Creates the table and its indexes; every statement uses IF NOT EXISTS, so running against an
    /// existing table is harmless. False when creation failed.
    /// </summary>
    internal bool EnsureTableExists()
    {
        try
        {
            using var connection = new NpgsqlConnection(_connectionString);
            connection.Open();

            // Index names embed the table name with its dots as underscores, since an index name
            // cannot be schema-qualified.
            var indexPrefix = _tableName.Replace('.', '_');
            var sql = $@"
                CREATE TABLE IF NOT EXISTS {_tableName} (
                    id BIGSERIAL PRIMARY KEY,
                    timestamp TIMESTAMP WITHOUT TIME ZONE NOT NULL,
                    level VARCHAR(20) NOT NULL,
                    message TEXT,
                    message_template TEXT,
                    exception TEXT,
                    source_context VARCHAR(200),
                    correlation_id VARCHAR(100),
                    request_id VARCHAR(100),
                    trace_id VARCHAR(50),
                    span_id VARCHAR(50),
                    user_id VARCHAR(100),
                    tenant_id VARCHAR(100),
                    application_name VARCHAR(100),
                    machine_name VARCHAR(100),
                    environment_name VARCHAR(50),
                    properties JSONB
                );

                CREATE INDEX IF NOT EXISTS idx_{indexPrefix}_timestamps ON {_tableName} (timestamp DESC);
                CREATE INDEX IF NOT EXISTS idx_{indexPrefix}_level_timestamp ON {_tableName} (level, timestamp DESC);
                CREATE INDEX IF NOT EXISTS idx_{indexPrefix}_correlation_id ON {_tableName} (correlation_id) WHERE correlation_id IS NOT NULL;
                CREATE INDEX IF NOT EXISTS idx_{indexPrefix}_request_id ON {_tableName} (request_id) WHERE request_id IS NOT NULL;
                CREATE INDEX IF NOT EXISTS idx_{indexPrefix}_trace_id ON {_tableName} (trace_id) WHERE trace_id IS NOT NULL;
                CREATE INDEX IF NOT EXISTS idx_{indexPrefix}_application ON {_tableName} (application_name) WHERE application_name IS NOT NULL;
                CREATE INDEX IF NOT EXISTS idx_{indexPrefix}_properties ON {_tableName} USING GIN (properties);
            ";

            using var command = new NpgsqlCommand(sql, connection);
            command.ExecuteNonQuery();
            return true;
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine($"[Serilog PostgreSQL Sink] Failed to create log table: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Returns DBNull when the property is missing or its scalar value is null, so missing context
    /// becomes SQL NULL.
    /// </summary>
    private static object GetPropertyValue(LogEvent logEvent, string propertyName)
    {
        if (logEvent.Properties.TryGetValue(propertyName, out var value))
        {
            // Unwrap ScalarValue to get actual value
            if (value is ScalarValue scalar)
                return scalar.Value ?? DBNull.Value;
            
            // Non-scalar values are rendered as text; Trim strips surrounding quotes, e.g. a
            // rendered "abc" becomes abc.
            return value.ToString().Trim('"');
        }
        return DBNull.Value;
    }

    private static string SerializeProperties(IReadOnlyDictionary<string, LogEventPropertyValue> properties)
    {
        // All values are flattened to strings, so numbers and structures lose their JSON type
        // inside the properties column.
        var dict = new Dictionary<string, string>();
        foreach (var kvp in properties)
        {
            if (kvp.Value is ScalarValue scalar)
            {
                // A null scalar is stored as JSON null.
                dict[kvp.Key] = scalar.Value?.ToString()!;
            }
            else
            {
                dict[kvp.Key] = kvp.Value.ToString().Trim('"');
            }
        }
        // Uses the source-generated JSON context, so no reflection-based serialization is needed.
        return System.Text.Json.JsonSerializer.Serialize(dict, CoreLoggingJsonContext.Default.DictionaryStringString);
    }
}
