using Core.Contracts;

namespace Contracts.Abstractions;

/// <summary>
/// Appends one text line per entry to a file, creating its folder. A blank path writes nothing.
/// </summary>
public sealed class TextFileDiagnosticsSink(string? filePath) : IDiagnosticsSink, IDisposable
{
    /// <summary>
    /// Shared by every instance, so writes run one at a time even when AppLog's provider and a
    /// container's provider append to the same file.
    /// </summary>
    private static readonly SemaphoreSlim Gate = new(1, 1);

    public string Name => "TextFile";

    public async Task WriteAsync(ILogEvent logEvent, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(filePath))
            return;

        var line = $"{logEvent.TimestampUtc:O} [{logEvent.Level}] [{logEvent.Topic}] {logEvent.Message}";
        if (!string.IsNullOrEmpty(logEvent.Exception))
            line += " " + logEvent.Exception;

        await Gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var fullPath = Path.GetFullPath(filePath);
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath)!);
            await File.AppendAllTextAsync(fullPath, line + Environment.NewLine, cancellationToken)
                .ConfigureAwait(false);
        }
        finally
        {
            Gate.Release();
        }
    }

    /// <summary>
    /// Each write opens and closes the file, so there is nothing to release.
    /// </summary>
    public void Dispose()
    {
    }
}
