using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users;

/// <summary>
/// What the current user may do to one user: edit and set the primary team of anyone, remove
/// anyone but themselves, reset the password of and send mail to the server's own users when they
/// sign in, and activate an archived or deactivated user while the licence has a free seat.
/// </summary>
public class UserAllowedOperationsBuilder(string authenticationType, int currentUserId, bool isUserCountBelowLicenseLimit)
{
    public IReadOnlySet<ServerUserOperation> GetAllowedOperations(ServerUser user)
    {
        var operations = new HashSet<ServerUserOperation> { ServerUserOperation.Edit, ServerUserOperation.SetPrimaryTeam };
        if (user.UserId != currentUserId) operations.Add(ServerUserOperation.Remove);
        if (authenticationType == "CyveTor" && user.UserType == "CyveTor")
        {
            operations.Add(ServerUserOperation.ResetPassword);
            operations.Add(ServerUserOperation.SendEmail);
        }
        if (user.ActiveStatus != UserActiveStatus.Active && isUserCountBelowLicenseLimit) operations.Add(ServerUserOperation.Activate);
        return operations;
    }
}
