using System.Reflection;
using Contracts.Abstractions;
using Serilog;

namespace Contracts.Diagnostics.Support;

/// <summary>
/// Facts about the running application.
/// </summary>
public static class AppInfo
{
    public static string CurrentAssemblyVersion { get; } =
        Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "0.0.0.0";
}

/// <summary>
/// Console output through a Serilog logger: Error when an exception is given, else Information.
/// </summary>
public sealed class ConsoleLogger(ILogger logger) : IConsoleLogger
{
    private static readonly Lazy<ConsoleLogger> DefaultLogger = new(() => new ConsoleLogger(
        new LoggerConfiguration().WriteTo.Console(outputTemplate: LoggerCommonBase.OutputTemplate)
            .CreateLogger()));

    /// <summary>
    /// Writes to the console with <see cref="LoggerCommonBase.OutputTemplate"/>.
    /// </summary>
    public static ConsoleLogger Default => DefaultLogger.Value;

    public void Log(Exception? exception, string messageTemplate, params object?[] propertyValues)
    {
        if (exception is not null)
            logger.Error(exception, messageTemplate, propertyValues);
        else
            logger.Information(messageTemplate, propertyValues);
    }
}

/// <summary>
/// Background work that nobody awaits.
/// </summary>
public static class TaskAsyncHelper
{
    /// <summary>
    /// Starts the work without waiting; a failure goes to standard error with the name and never
    /// reaches the caller.
    /// </summary>
    public static void FireAndForget(Func<Task> work, string name)
    {
        _ = Task.Run(async () =>
        {
            try
            {
                await work().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"[{name}] failed: {e}");
            }
        });
    }
}
