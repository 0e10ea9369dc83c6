/*
 * A user reduced to an id and a display name for the leave report.
 */
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Leave.Models;

public sealed record LeaveUserModel(int UserId, string DisplayName)
{
    public static LeaveUserModel Create(ServerUser user) => new(user.UserId, user.DisplayName);
}
