using Autofac;
using Oblatix.CyveTor.Shared.Helpers;

namespace Oblatix.CyveTor.Shared.Mediator;

/// <summary>
/// Resolves each handler from the lifetime scope the mediator lives in, so that a web request's
/// handler gets that request's user.
/// </summary>
public class Mediator(ILifetimeScope scope) : IMediator
{
    public Task<object?> SendAsync(object request, CancellationToken cancellationToken = default)
    {
        var requestType = request.GetType();
        var responseType = requestType.EnumerateInterfaceTypes(typeof(IRequest<>)).Single().GetGenericArguments()[0];
        return (Task<object?>)typeof(Mediator).GetMethod(nameof(HandleAsync), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!
            .MakeGenericMethod(requestType, responseType)
            .Invoke(this, [request, cancellationToken])!;
    }

    private async Task<object?> HandleAsync<TRequest, TResponse>(TRequest request, CancellationToken cancellationToken)
        where TRequest : IRequest<TResponse>
    {
        return await scope.Resolve<IRequestHandler<TRequest, TResponse>>().Handle(request, cancellationToken).ConfigureAwait(false);
    }
}
