/*
 * Forwards Serilog events to an HTTP ingestion endpoint without making the logging thread wait on
 * the network. Emit turns each event into a flat payload of strings and appends it to a bounded
 * concurrent queue. A background task started by the constructor drains that queue one payload at
 * a time and posts each as JSON. Failed or timed-out posts are dropped, not retried. Dispose
 * cancels the worker, waits briefly for it, then releases the HTTP client and the cancellation
 * source.
 */
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using Core.Contracts;
using System.Net.Http.Json;
using Serilog.Core;
using Serilog.Events;

namespace Core.Logging;

/// <summary>
/// ApplicationName overrides the event's value only when not blank; EnvironmentName and DeviceName
/// override whenever they are non-null.
/// </summary>
public sealed class RemoteLogIngestionOptions
{
    public bool Enabled { get; set; }
    public string EndpointUrl { get; set; } = string.Empty;
    public string? ApiKey { get; set; }
    public string ApiKeyHeaderName { get; set; } = "x-api-key";
    public string? Topic { get; set; }
    public string? ApplicationName { get; set; }
    public string? EnvironmentName { get; set; }
    public string? DeviceName { get; set; }
    /// <summary>
    /// Emit discards the oldest pending payloads once this many are queued.
    /// </summary>
    public int MaxQueueLength { get; set; } = 1000;
}

public sealed class RemoteLogIngestionSink : ILogEventSink, IDisposable
{
    private readonly RemoteLogIngestionOptions _options;
    private readonly HttpClient _httpClient;
    /// <summary>
    /// Filled by any thread calling Emit and emptied only by the single worker task.
    /// </summary>
    private readonly ConcurrentQueue<AppDiagnosticsLogEvent> _queue = new();
    private readonly CancellationTokenSource _shutdown = new();
    private readonly Task _worker;
    private int _isDisposed;

    public RemoteLogIngestionSink(RemoteLogIngestionOptions options)
    {
        _options = options ?? throw new ArgumentNullException(nameof(options));
        // Bounds each post at five seconds.
        _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
        // The worker starts even when Enabled is false; it then polls an empty queue.
        _worker = Task.Run(ProcessQueueAsync);
    }

    public void Emit(LogEvent logEvent)
    {
        // Checked on every event, so changing the shared options object affects later events.
        if (!_options.Enabled || string.IsNullOrWhiteSpace(_options.EndpointUrl))
        {
            return;
        }

        // All values are turned into strings now, so the worker never touches the LogEvent;
        // RenderMessage gets no format provider.
        var payload = new AppDiagnosticsLogEvent
        {
            TimestampUtc = logEvent.Timestamp.UtcDateTime,
            Level = logEvent.Level.ToString(),
            Message = logEvent.RenderMessage(),
            MessageTemplate = logEvent.MessageTemplate.Text,
            Exception = logEvent.Exception?.ToString(),
            ApplicationName = ResolveApplicationName(logEvent),
            EnvironmentName = _options.EnvironmentName ?? ResolveScalarProperty(logEvent, "EnvironmentName"),
            DeviceName = _options.DeviceName ?? ResolveScalarProperty(logEvent, "MachineName"),
            Topic = _options.Topic,
            Properties = FlattenProperties(logEvent.Properties)
        };

        _queue.Enqueue(payload);

        // For example, with MaxQueueLength 1000 and 1001 payloads queued, one oldest payload is
        // removed and lost.
        while (_queue.Count > _options.MaxQueueLength && _queue.TryDequeue(out _))
        {
        }
    }

    private async Task ProcessQueueAsync()
    {
        while (!_shutdown.IsCancellationRequested)
        {
            try
            {
                // An empty queue makes the worker sleep 100 ms, so a new payload can wait about
                // that long.
                if (!_queue.TryDequeue(out var payload))
                {
                    await Task.Delay(100, _shutdown.Token).ConfigureAwait(false);
                    continue;
                }

                await TryPostAsync(payload).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (_shutdown.IsCancellationRequested)
            {
                // Shutdown's cancellation, from the delay or the send, ends the worker; a send that
                // times out is dropped like any other failed send.
                break;
            }
            catch
            {
                // Log ingestion must never break the host application.
            }
        }
    }

    private async Task TryPostAsync(AppDiagnosticsLogEvent payload)
    {
        // An invalid URL throws here; the worker catches it and loses only this payload.
        using var request = new HttpRequestMessage(HttpMethod.Post, _options.EndpointUrl.Trim());
        
        if (!string.IsNullOrWhiteSpace(_options.ApiKey))
        {
            request.Headers.TryAddWithoutValidation(_options.ApiKeyHeaderName, _options.ApiKey);
        }
        
        // Serialized with the type metadata from CoreLoggingJsonContext.
        request.Content = JsonContent.Create(payload, CoreLoggingJsonContext.Default.AppDiagnosticsLogEvent);

        // The shutdown token lets Dispose abort a send in flight.
        using var response = await _httpClient.SendAsync(request, _shutdown.Token).ConfigureAwait(false);
        _ = response.IsSuccessStatusCode;
    }

    /// <summary>
    /// For example, blank options and an ApplicationName property of "   " give "UnknownApp".
    /// </summary>
    private string ResolveApplicationName(LogEvent logEvent)
    {
        if (!string.IsNullOrWhiteSpace(_options.ApplicationName))
        {
            return _options.ApplicationName;
        }

        string? fromLog = ResolveScalarProperty(logEvent, "ApplicationName");
        if (!string.IsNullOrWhiteSpace(fromLog))
        {
            return fromLog;
        }

        return "UnknownApp";
    }

    /// <summary>
    /// A missing key gives null; a non-scalar value gives its rendered text with surrounding double
    /// quotes trimmed.
    /// </summary>
    private static string? ResolveScalarProperty(LogEvent logEvent, string key)
    {
        if (!logEvent.Properties.TryGetValue(key, out LogEventPropertyValue? value))
        {
            return null;
        }

        if (value is ScalarValue scalarValue)
        {
            return scalarValue.Value?.ToString();
        }

        return value.ToString().Trim('"');
    }

    private static Dictionary<string, string?> FlattenProperties(
        IReadOnlyDictionary<string, LogEventPropertyValue> properties)
    {
        // Keys differing only in case collapse into one entry, and the later value overwrites; a
        // null scalar becomes an empty string.
        var flattened = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);
        foreach ((string key, LogEventPropertyValue value) in properties)
        {
            flattened[key] = value is ScalarValue scalarValue
                ? scalarValue.Value?.ToString() ?? string.Empty
                : value.ToString().Trim('"');
        }

        return flattened;
    }

    public void Dispose()
    {
        // A second Dispose call sees 1 and returns at once.
        if (Interlocked.Exchange(ref _isDisposed, 1) == 1)
        {
            return;
        }

        // Cancelling first ends the worker's delay or current send, so the loop stops and
        // still-queued payloads are never sent.
        _shutdown.Cancel();

        try
        {
            _worker.Wait(TimeSpan.FromSeconds(1));
        }
        catch
        {
            // Best effort shutdown for background worker.
        }

        // Released only after the worker has had up to one second to stop.
        _httpClient.Dispose();
        _shutdown.Dispose();
    }
}
