namespace Oblatix.CyveTor.Shared.Mediator;

/// <summary>
/// A request whose handler answers with a <typeparamref name="TResponse"/>.
/// </summary>
public interface IRequest<out TResponse>;
