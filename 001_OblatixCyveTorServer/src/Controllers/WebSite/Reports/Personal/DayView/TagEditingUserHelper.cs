using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Personal.DayView;

/// <summary>
/// Whose tags the signed-in user may edit besides its own.
/// </summary>
public class TagEditingUserHelper(IUserAccessor userAccessor, IUserDatabase userDatabase, AuthorizationReader authorizationReader)
{
    /// <summary>
    /// The other users the signed-in user holds EditContent over.
    /// </summary>
    public async Task<ServerUser[]> GetUsersForTagEditingAsync(CancellationToken cancellationToken)
    {
        var user = userAccessor.User;
        var users = await userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false);
        return (await authorizationReader.GetTargetUsersForOperationAsync(AuthorizationUser.Create(user), Operation.EditContent, users, cancellationToken).ConfigureAwait(false))
            .Where(a => a.UserId != user.UserId).ToArray();
    }
}
