using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.ActiveDirectory;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users;

public partial class UserService : IUserService
{
    /// <summary>
    /// Refreshes the stored name, username and e-mail from the directory: on Windows only when
    /// authentication is "Windows", elsewhere from the directory a plug-in provides. With any other
    /// type, or a SID that no longer resolves, the user is left unchanged.
    /// </summary>
    public async Task UpdateNameFromActiveDirectoryAsync(ServerUser user, CancellationToken cancellationToken = default)
    {
        using (Profiler.Task("UserService.UpdateNameFromActiveDirectory"))
        {
            IUserSource? updatedWindowsUser = !OperatingSystem.IsWindows() ? _activeDirectoryApi().FindBySecurityId(user.UserKey)
                : _globalAppSettings.GetSnapshot().AuthenticationType() == "Windows" ? _windowsUserFinder.FindBySecurityId(user.UserKey) : null;

            if (updatedWindowsUser != null)
            {
                var userDetails = await updatedWindowsUser.GetUserDetailsAsync(TimeSpan.FromSeconds(30), cancellationToken);
                // Saves only on a real change. A null name or e-mail from the directory keeps the
                // stored value, so a username change alone still saves with the old display name.
                if ((userDetails != null && userDetails.Name != null && user.DisplayName != userDetails.Name)
                    || (user.Username != updatedWindowsUser.Username)
                    || (userDetails != null && userDetails.Email != null && user.Email != userDetails.Email))
                {
                    await _userDatabase.SaveAsync(user.Update(updatedWindowsUser.Username!, userDetails?.Name ?? user.DisplayName, user.UserKey, userDetails?.Email ?? user.Email), cancellationToken).ConfigureAwait(false);
                }
            }
        }
    }
}
