/*
 * Handles one request type and returns its response asynchronously.
 */
namespace Oblatix.CyveTor.Shared.Mediator;

public interface IRequestHandler<in TRequest, TResponse> where TRequest : IRequest<TResponse>
{
    Task<TResponse> Handle(TRequest request, CancellationToken cancellationToken);
}
