using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;

namespace Core.Logging;

/// <summary>
/// Extensions for registering Core.Logging services into dependency injection.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers ICoreLoggerFactory as a singleton.
    /// This allows internal services to obtain ILogger instances without injecting ILogger<T> into singletons.
    /// </summary>
    public static IServiceCollection AddCoreLogging(this IServiceCollection services)
    {
        // TryAdd keeps any ICoreLoggerFactory already registered, so calling this twice or after a
        // custom registration changes nothing.
        services.TryAddSingleton<ICoreLoggerFactory>(sp => new CoreLoggerFactory(sp.GetRequiredService<ILoggerFactory>()));
        return services;
    }
}
