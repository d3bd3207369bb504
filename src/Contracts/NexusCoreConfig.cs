namespace Contracts.Constant;

/// <summary>
/// Common logger settings, read from the environment when made.
/// </summary>
public sealed class NexusCoreConfig
{
    public string? FilePath { get; } = Environment.GetEnvironmentVariable("NexusCore__FilePath");

    public string? ConnectionString { get; } = Environment.GetEnvironmentVariable("NexusCore__ConnectionString");

    /// <summary>
    /// True only when NexusCore__EnableLogConsole is "true", in any case.
    /// </summary>
    public bool EnableLogConsole { get; } = string.Equals(
        Environment.GetEnvironmentVariable("NexusCore__EnableLogConsole"), "true", StringComparison.OrdinalIgnoreCase);
}
