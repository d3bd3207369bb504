// Logs a few entries each way that Core.Logging offers. It reads NexusCore__ConnectionString,
// NexusCore__FilePath and NexusCore__RemoteEndpoint (the ingestion URL) from the environment.
using Contracts.Constant;
using Core.Logging;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

var settings = new NexusCoreConfig();
var ingestionUrl = CommonLogger.DefaultRemoteEndpoint ?? "http://127.0.0.1:5080/";

// Serilog with the standard enrichers, writing to the console, PostgreSQL and remote ingestion.
using (var serilog = SerilogBootstrap.ConfigureLogger(new ConfigurationBuilder().Build(), "Core.Logging.Example")
           .WriteTo.PostgreSql(settings.ConnectionString!)
           .WriteTo.RemoteLogIngestion(new RemoteLogIngestionOptions
           {
               Enabled = true, EndpointUrl = ingestionUrl, ApiKey = "example-key", Topic = "Example"
           })
           .CreateLogger())
{
    LoggingContext.SetContext(Guid.NewGuid().ToString("N"), tenantId: 1, productArea: "checkout");
    serilog.Information("Order {OrderId} placed", 42);
    serilog.Warning("Stock low for {Sku}", "SKU-7");
    LoggingContext.Clear();
    // The ingestion sink drops what is still queued when it is disposed, so give it time to send.
    await Task.Delay(TimeSpan.FromSeconds(1));
}

// The static AppLog, through the common logger made last.
_ = new CommonLogger(settings.FilePath, settings.ConnectionString);
AppLog.Info("Orders", "Order placed", props: new Dictionary<string, string> { ["OrderId"] = "42" });
AppLog.Error("Orders", "Payment failed", new InvalidOperationException("card declined"));

// The container's ICoreLoggerFactory, over the common logger that AddCommonLogger registers.
var services = new ServiceCollection();
services.AddCommonLogger();
services.AddCoreLogging();
using var provider = services.BuildServiceProvider();
provider.GetRequiredService<ICoreLoggerFactory>().CreateLogger("Billing").Warn("Invoice late", new { InvoiceId = 7 });

// File and database writes run in the background; let them finish before the process ends.
await Task.Delay(TimeSpan.FromSeconds(2));
Console.WriteLine($"Entries went to the console, {settings.FilePath}, the logs table and {ingestionUrl}");
