namespace Oblatix.CyveTor.Shared.Mediator;

public interface IMediator
{
    /// <summary>
    /// Runs the handler of the request's runtime type; its response comes back boxed.
    /// </summary>
    Task<object?> SendAsync(object request, CancellationToken cancellationToken = default);
}
