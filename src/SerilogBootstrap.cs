using Serilog;
using Serilog.Configuration;
using Serilog.Events;
using Serilog.Core;
using Microsoft.Extensions.Configuration;

namespace Core.Logging;

/// <summary>
/// Provides standardized Serilog configuration with industry-standard enrichment.
/// Ensures all applications (web API, worker services, console apps) can log with proper context.
/// </summary>
public static class SerilogBootstrap
{
    /// <summary>
    /// Applies industry-standard enrichers to logger configuration.
    /// Includes: Application context, request context, and machine context.
    /// </summary>
    public static LoggerConfiguration ApplyEnrichers(
        LoggerConfiguration config,
        string applicationName)
    {
        // Custom enrichers run before FromLogContext, and AddPropertyIfAbsent keeps the first
        // value set, so ambient values win over same-named log-context properties.
        return config
            .Enrich.With(new ApplicationNameEnricher(applicationName))
                   .Enrich.With(new TenantIdEnricher())
                   .Enrich.With(new TenantUidEnricher())
                   .Enrich.With(new UserUidEnricher())
                   .Enrich.With(new SubsystemEnricher())
                   .Enrich.With(new RouteEnricher())
                   .Enrich.With(new HttpMethodEnricher())
                   .Enrich.With(new StatusCodeEnricher())
                   .Enrich.With(new CorrelationIdEnricher())
                   .Enrich.With(new RequestIdEnricher())
                   .Enrich.With(new ProductAreaEnricher())
                   .Enrich.With(new ActivityEnricher())
                   .Enrich.FromLogContext()
                   .Enrich.WithEnvironmentName()
                   .Enrich.WithMachineName()
                   .Enrich.WithThreadId()
                   .Enrich.WithProcessId()
                   .Enrich.WithProperty("ApplicationName", applicationName);
    }

    /// <summary>
    /// Configures logger with reasonable defaults, or with the "Serilog" configuration section when present.
    /// Suitable for all entry points: web APIs, background services, CLI tools, tests.
    /// </summary>
    public static LoggerConfiguration ConfigureLogger(
        IConfiguration configuration,
        string applicationName)
    {
        var config = new LoggerConfiguration();
        // Enrichers are applied first, so they stay in place whichever branch below runs.
        ApplyEnrichers(config, applicationName);

        var serilogSection = configuration.GetSection("Serilog");
        if (serilogSection.Exists())
        {
            // When a "Serilog" section exists, levels and sinks come entirely from it; none of the
            // defaults below apply, so a section without sinks writes nowhere.
            config.ReadFrom.ConfigurationSection(serilogSection);
        }
        else
        {
            // Defaults: Information and above, Microsoft namespaces at Warning, console output
            // only.
            config
                .MinimumLevel.Is(LogEventLevel.Information)
                .MinimumLevel.Override("Microsoft", LogEventLevel.Warning)
                .MinimumLevel.Override("Microsoft.AspNetCore", LogEventLevel.Warning)
                .MinimumLevel.Override("Microsoft.EntityFrameworkCore", LogEventLevel.Warning)
                .WriteTo.Console(
                    outputTemplate: 
                        "[{Timestamp:HH:mm:ss} {Level:u3}] [{ApplicationName}] {Message:lj}{NewLine}{Exception}");
        }

        return config;
    }
}
