/*
 * Public concrete logger passing an optional file path, connection string and Serilog
 * configuration callback to its base.
 */
using Contracts.Abstractions;
using Contracts.Constant;
using Serilog;
using Serilog.Core;

namespace Core.Logging;

public sealed class CommonLogger(
    string? filePath = null,
    string? connectionString = null,
    Action<LoggerConfiguration?>? configureLogger = null)
    : LoggerCommonBase(filePath, connectionString, configureLogger)
{
}
