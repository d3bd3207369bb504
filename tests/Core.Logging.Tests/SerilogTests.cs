/*
 * Checks SerilogBootstrap's enrichment from LoggingContext and an Activity, and its reading of the
 * Serilog configuration section. It also covers the PostgreSql sink with a schema-qualified table
 * name, a hyphenated one and a database that appears only later. Remote ingestion is checked for
 * posting JSON with the API key header, honouring Enabled per event and carrying on after an
 * unanswered request.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Npgsql;
using Serilog;
using Serilog.Events;
using static Core.Logging.Tests.TestSupport;

namespace Core.Logging.Tests;

public class SerilogTests
{
    [Fact]
    public void Bootstrap_enriches_events_from_context_and_reads_the_serilog_section()
    {
        var sink = new CapturingSink();
        // An empty configuration sets no level, so both Information events reach the capturing
        // sink.
        using var logger = SerilogBootstrap.ConfigureLogger(new ConfigurationBuilder().Build(), "Billing.Api")
            .WriteTo.Sink(sink).CreateLogger();
        // The tenant is 42, no user id is given and the product area is "billing"; the correlation
        // id also appears as request_id.
        LoggingContext.SetContext("corr-1", 42, null, "billing");
        (LoggingContext.TenantUid, LoggingContext.UserUid, LoggingContext.Subsystem) = ("t-1", "u-1", "invoices");
        (LoggingContext.Route, LoggingContext.HttpMethod, LoggingContext.StatusCode) = ("/api/x", "POST", 201);
        // A started Activity makes the TraceId property available to the first event.
        using (new Activity("request").Start())
            logger.Information("with context");
        LoggingContext.Clear();
        // After Clear, ApplicationName is the only expected property left, as the Intersect check
        // below shows.
        logger.Information("without context");

        var expected = new Dictionary<string, object>
        {
            ["ApplicationName"] = "Billing.Api", ["CorrelationId"] = "corr-1", ["TenantId"] = 42,
            ["request_id"] = "corr-1", ["product_area"] = "billing", ["tenant_uid"] = "t-1", ["user_uid"] = "u-1",
            ["subsystem"] = "invoices", ["route"] = "/api/x", ["http_method"] = "POST", ["status_code"] = 201
        };
        foreach (var (key, value) in expected)
            Assert.Equal(value, ((ScalarValue)sink.Events[0].Properties[key]).Value);
        Assert.Contains("TraceId", sink.Events[0].Properties.Keys);
        Assert.Contains("MachineName", sink.Events[0].Properties.Keys);
        Assert.Equal(["ApplicationName"], sink.Events[1].Properties.Keys.Intersect(expected.Keys));

        var section = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["Serilog:MinimumLevel"] = "Warning" }).Build();
        var filtered = new CapturingSink();
        using var warningLogger = SerilogBootstrap.ConfigureLogger(section, "Billing.Api").WriteTo.Sink(filtered).CreateLogger();
        warningLogger.Information("dropped");
        warningLogger.Warning("kept");
        Assert.Equal("kept", Assert.Single(filtered.Events).MessageTemplate.Text);
    }

    [Fact]
    public async Task PostgreSql_sink_writes_rows_to_a_schema_qualified_table()
    {
        // A session time zone other than UTC must not shift the stored UTC timestamp.
        var tokyo = new NpgsqlConnectionStringBuilder(ConnectionString) { Timezone = "Asia/Tokyo" };
        // ApplyEnrichers is used without ConfigureLogger, so events go only to the two PostgreSql
        // sinks.
        using (var logger = SerilogBootstrap.ApplyEnrichers(new LoggerConfiguration(), "Sink.Test")
                   .WriteTo.PostgreSql(tokyo.ConnectionString, "public.app_logs")
                   .WriteTo.PostgreSql(ConnectionString, "app-logs")
                   .CreateLogger())
        {
            // The context gives correlation_id "corr-6" and tenant_id 6, which the row check below
            // reads as text.
            LoggingContext.SetContext("corr-6", 6);
            logger.Warning("stored {Count}", 3);
            LoggingContext.Clear();
        }

        // The query runs after the using block has disposed the logger, and exactly one row is
        // expected in public.app_logs.
        var row = Assert.Single(await QueryAsync(
            "SELECT message, level, correlation_id, tenant_id, properties->>'Count', timestamp FROM public.app_logs"));
        Assert.Equal(new object?[] { "stored 3", "Warning", "corr-6", "6", "3" }, row[..5]);
        Assert.InRange((DateTime)row[5]!, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);
        // The hyphenated table name leads to no table, which to_regclass reports as null.
        Assert.Null(Assert.Single(await QueryAsync("SELECT to_regclass('public.\"app-logs\"')::text"))[0]);
    }

    [Fact]
    public async Task PostgreSql_sink_makes_its_table_once_the_database_is_reachable()
    {
        var late = new NpgsqlConnectionStringBuilder(ConnectionString) { Database = "core_logging_late" };
        // The database is dropped first, so "lost" is written while it cannot be reached.
        await QueryAsync("DROP DATABASE IF EXISTS core_logging_late");
        using var logger = new LoggerConfiguration().WriteTo.PostgreSql(late.ConnectionString).CreateLogger();

        logger.Information("lost");
        await QueryAsync("CREATE DATABASE core_logging_late");
        logger.Information("kept");

        // Only "kept" is in the table: it was made once the database existed, and "lost" was not
        // kept.
        Assert.Equal("kept", Assert.Single(await QueryAsync("SELECT message FROM logs", late.ConnectionString))[0]);
    }

    [Fact]
    public async Task Remote_ingestion_posts_json_with_the_api_key()
    {
        // Port 0 makes the system pick a free port; the probe is stopped so HttpListener can take
        // it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/ingest/";
        probe.Stop();
        using var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        // The wait for a request starts before anything is logged, so the first POST is caught.
        var received = listener.GetContextAsync();
        // Enabled is left unset here, so "disabled" is not sent.
        var options = new RemoteLogIngestionOptions { EndpointUrl = url, ApiKey = "k-1", ApplicationName = "Remote.Test" };
        using var logger = new LoggerConfiguration().WriteTo.RemoteLogIngestion(options).CreateLogger();

        // Events queue in order, so had the disabled one been queued it would arrive first.
        logger.Information("disabled");
        // The sink reads the same options object, so this change applies to the next event.
        options.Enabled = true;
        logger.Error("sent {Id}", 5);

        var context = await received.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal("k-1", context.Request.Headers["x-api-key"]);
        var body = JsonDocument.Parse(await new StreamReader(context.Request.InputStream).ReadToEndAsync()).RootElement;
        Assert.Equal("Remote.Test", body.GetProperty("applicationName").GetString());
        Assert.Equal("sent 5", body.GetProperty("message").GetString());
        Assert.Equal("Error", body.GetProperty("level").GetString());

        // That send is left unanswered past the client timeout; the next event is still sent.
        var next = listener.GetContextAsync();
        logger.Information("after timeout");
        // Up to 15 seconds, which leaves room for the earlier send to time out before this one
        // arrives.
        context = await next.WaitAsync(TimeSpan.FromSeconds(15));
        body = JsonDocument.Parse(await new StreamReader(context.Request.InputStream).ReadToEndAsync()).RootElement;
        Assert.Equal("after timeout", body.GetProperty("message").GetString());
        // Only this request is answered with the default status.
        context.Response.Close();
    }
}
