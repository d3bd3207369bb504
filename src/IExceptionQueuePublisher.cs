namespace Core.Logging;

/// <summary>
/// Publishes exception payloads to a message queue.
/// </summary>
public interface IExceptionQueuePublisher
{
    Task PublishAsync(ExceptionPayload payload, CancellationToken cancellationToken = default);
}
