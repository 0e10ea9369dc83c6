/*
 * Gets one user's allowed operations by calling the batch overload with a single-element array and
 * taking its entry. Single throws if the result holds zero entries or several.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users;

public static class UserServiceExtensions
{
    public static async Task<IReadOnlySet<ServerUserOperation>> GetAllowedOperationsAsync(this IUserService userService, ServerUser user, int currentUserId, CancellationToken cancellationToken = default)
    {
        var allowedOperationsByUserId = await userService.GetAllowedOperationsAsync([user], currentUserId, cancellationToken).ConfigureAwait(false);
        return allowedOperationsByUserId.Single().Value;
    }
}
