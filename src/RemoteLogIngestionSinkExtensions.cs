/*
 * Registers a RemoteLogIngestionSink built from the given options.
 */
using Serilog;
using Serilog.Configuration;
using Serilog.Events;

namespace Core.Logging;

public static class RemoteLogIngestionSinkExtensions
{
    public static LoggerConfiguration RemoteLogIngestion(
        this LoggerSinkConfiguration loggerConfiguration,
        RemoteLogIngestionOptions options)
    {
        // Verbose leaves level filtering to the logger's own minimum level.
        return loggerConfiguration.Sink(
            new RemoteLogIngestionSink(options),
            restrictedToMinimumLevel: LogEventLevel.Verbose);
    }
}
