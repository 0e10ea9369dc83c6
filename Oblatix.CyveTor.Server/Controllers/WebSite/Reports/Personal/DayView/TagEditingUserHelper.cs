using System.Security;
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

    /// <summary>
    /// Throws <see cref="System.Security.SecurityException"/> unless the user is the signed-in one
    /// (or null) or one whose tags it may edit.
    /// </summary>
    public async Task AssertUserForTagEditingAsync(int? userId, CancellationToken cancellationToken)
        => await GetUserForTagEditingAsync(userId, cancellationToken).ConfigureAwait(false);

    /// <summary>
    /// The signed-in user for no id or its own, else the user of the id when the signed-in user
    /// holds EditContent over it.
    /// </summary>
    public async Task<ServerUser> GetUserForTagEditingAsync(int? userId, CancellationToken cancellationToken)
    {
        if (userId == null || userId == userAccessor.User.UserId)
            return userAccessor.User;
        return (await GetUsersForTagEditingAsync(cancellationToken).ConfigureAwait(false)).SingleOrDefault(a => a.UserId == userId)
               ?? throw new SecurityException($"The tags of user {userId} may not be edited.");
    }
}
