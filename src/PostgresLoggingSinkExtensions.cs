using Serilog;
using Serilog.Configuration;
using Serilog.Events;

namespace Core.Logging;

/// <summary>
/// Extension methods for configuring Serilog PostgreSQL sink.
/// </summary>
public static class PostgresLoggingSinkExtensions
{
    /// <summary>
    /// Adds a PostgreSQL sink to Serilog configuration.
    /// </summary>
    /// <param name="loggerConfiguration">The Serilog logger configuration.</param>
    /// <param name="connectionString">PostgreSQL connection string.</param>
    /// <param name="tableName">Name of the log table (default: "logs").</param>
    /// <param name="formatProvider">Optional format provider for message rendering.</param>
    /// <returns>Configured logger configuration.</returns>
    public static LoggerConfiguration PostgreSql(
        this LoggerSinkConfiguration loggerConfiguration,
        string connectionString,
        string tableName = "logs",
        IFormatProvider? formatProvider = null)
    {
        // Verbose lets the sink accept every level; actual filtering comes from the logger's
        // minimum level configuration.
        return loggerConfiguration.Sink(
            new PostgresLoggingSink(connectionString, tableName, formatProvider),
            restrictedToMinimumLevel: LogEventLevel.Verbose);
    }
}
