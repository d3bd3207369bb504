namespace Contracts.Diagnostics.Support;

/// <summary>
/// Nested key/value scopes that flow with the async execution context; category loggers read the
/// open scopes' items into each entry.
/// </summary>
public static class AsyncScope
{
    public const string SourceContextKey = "SourceContext";
    public const string ApplicationNameKey = "ApplicationName";
    public const string AssemblyVersionKey = "AssemblyVersion";
    public const string EnvironmentKey = "EnvironmentName";
    public const string DeviceKey = "DeviceName";
    public const string TopicKey = "Topic";
    public const string MembersNameKey = "MemberName";
    public const string HttpRequestKey = "HttpRequest";
    public const string HttpResponseKey = "HttpResponse";
    public const string UnitKey = "Unit";

    private static readonly AsyncLocal<Scope?> CurrentScope = new();

    /// <summary>
    /// Opens a scope inside the current one; disposing it restores the scope that was open before.
    /// </summary>
    public static IDisposable Begin(Dictionary<string, object> items)
    {
        var scope = new Scope(items, CurrentScope.Value);
        CurrentScope.Value = scope;
        return scope;
    }

    /// <summary>
    /// Merges the items of every open scope, an inner scope's value winning over an outer one's;
    /// false when no scope is open.
    /// </summary>
    public static bool TryGetCurrent(out Dictionary<string, object> items)
    {
        items = new Dictionary<string, object>();
        for (var scope = CurrentScope.Value; scope is not null; scope = scope.Parent)
            foreach (var (key, value) in scope.Items)
                items.TryAdd(key, value);
        return CurrentScope.Value is not null;
    }

    private sealed class Scope(Dictionary<string, object> items, Scope? parent) : IDisposable
    {
        public Dictionary<string, object> Items { get; } = items;
        public Scope? Parent { get; } = parent;

        public void Dispose() => CurrentScope.Value = Parent;
    }
}
