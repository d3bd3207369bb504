using Microsoft.Extensions.Logging;

namespace Core.Logging;

/// <summary>
/// No-op exception queue publisher that discards payloads.
/// </summary>
public sealed class NoOpExceptionQueuePublisher : IExceptionQueuePublisher
{
    /// <summary>
    /// Discards the payload without publishing.
    /// </summary>
    public Task PublishAsync(ExceptionPayload payload, CancellationToken cancellationToken = default)
        => Task.CompletedTask;
}
