using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Security;

public interface IUserAccessor
{
    bool HasValue { get; }

    /// <summary>
    /// The current user; throws when there is none.
    /// </summary>
    ServerUser User { get; }
}
