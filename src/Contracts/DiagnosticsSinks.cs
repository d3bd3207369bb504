using System.Collections.Concurrent;
using Core.Contracts;

namespace Contracts.Abstractions;

/// <summary>
/// A destination that category loggers write their entries to in the background.
/// </summary>
public interface IDiagnosticsSink
{
    string Name { get; }
    Task WriteAsync(ILogEvent logEvent, CancellationToken cancellationToken);
}

/// <summary>
/// Keeps every entry written to it until it is disposed.
/// </summary>
public sealed class InMemoryDiagnosticsSink : IDiagnosticsSink, IDisposable
{
    private readonly ConcurrentQueue<ILogEvent> _events = new();

    public string Name => "InMemory";

    public Task WriteAsync(ILogEvent logEvent, CancellationToken cancellationToken)
    {
        _events.Enqueue(logEvent);
        return Task.CompletedTask;
    }

    public void Dispose() => _events.Clear();
}

/// <summary>
/// Passes each entry to every inner sink; a failing sink does not stop the others, and its failure
/// is rethrown once all of them have finished.
/// </summary>
public sealed class CompositeDiagnosticsSink(IEnumerable<IDiagnosticsSink> sinks) : IDiagnosticsSink
{
    private readonly IDiagnosticsSink[] _sinks = sinks.ToArray();

    public string Name => string.Join("+", _sinks.Select(sink => sink.Name));

    public Task WriteAsync(ILogEvent logEvent, CancellationToken cancellationToken)
    {
        // The async lambda turns a synchronous throw into a faulted task, so every sink is started.
        return Task.WhenAll(_sinks.Select(async sink => await sink.WriteAsync(logEvent, cancellationToken)));
    }
}
