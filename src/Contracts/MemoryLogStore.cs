using Core.Contracts;

namespace Contracts.Abstractions;

/// <summary>
/// Thread-safe store of the newest entries; once it holds its capacity, each new entry drops the
/// oldest.
/// </summary>
public sealed class MemoryLogStore
{
    private const int Capacity = 1000;

    private readonly Queue<ILogEvent> _entries = new();

    public void Append(ILogEvent logEvent)
    {
        lock (_entries)
        {
            _entries.Enqueue(logEvent);
            if (_entries.Count > Capacity)
                _entries.Dequeue();
        }
    }

    /// <summary>
    /// A copy of the kept entries, oldest first.
    /// </summary>
    public IReadOnlyList<ILogEvent> GetEntries()
    {
        lock (_entries)
        {
            return _entries.ToArray();
        }
    }
}
