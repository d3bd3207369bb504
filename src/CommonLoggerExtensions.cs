/*
 * Adds AddCommonLogger to service collections, registering a shared common logger and a logger
 * factory built on one CategoryLoggerProvider. Both use TryAddSingleton, so earlier registrations
 * are kept and each factory runs on first resolution.
 */
using Contracts.Abstractions;
using Contracts.Constant;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Serilog;

namespace Core.Logging;

public static class CommonLoggerExtensions
{
    extension(IServiceCollection services)
    {
        public void AddCommonLogger()
        {
            services.TryAddSingleton<ICommonLogger>(_ =>
            {
                var nexusCoreConfig = new NexusCoreConfig();
                return new CommonLogger(nexusCoreConfig.FilePath, nexusCoreConfig.ConnectionString, config =>
                {
                    // The Serilog console sink is added only when configuration enables it.
                    if (nexusCoreConfig.EnableLogConsole)
                        config?.WriteTo
                            .Console(outputTemplate: LoggerCommonBase.OutputTemplate);
                });
            });
            // The provider takes whichever ICommonLogger the container resolves; device and remote
            // values are supplied only on mobile.
            services.TryAddSingleton<ILoggerFactory>(sp => new LoggerFactory([new CategoryLoggerProvider(
                sp.GetRequiredService<ICommonLogger>(),
                CommonLogger.DefaultApplicationName,
                CommonLogger.DefaultEnvironmentName,
                AppEnvironment.IsMobile ? AppEnvironment.DeviceName : null,
                AppEnvironment.IsMobile ? CommonLogger.DefaultRemoteEndpoint : null)]));
            // Clearing ExternalFactory keeps AppLog on its own lazily built provider.
            AppLog.ExternalFactory = null;
        }
    }
}
