/*
 * Gives access to a ClientContext and tells whether one is present.
 */
namespace Oblatix.CyveTor.Server.Client;

public interface IClientContextAccessor
{
    ClientContext Context { get; }

    bool HasValue { get; }
}
