/*
 * Returns the usernames of the server's administrators. The member ids of the server Administrator
 * role are read, those users are loaded from the user database, and only users of the type that
 * the authentication setting allows are kept. Both lookups resolve their services through the
 * setup database provider with GetRequiredService, so they throw when those services cannot be
 * resolved there.
 */
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Server.Setup.DatabaseConnectionHandling;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Users;
using Microsoft.Extensions.DependencyInjection;

namespace Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.Administrators;

public class SetupAdministrationService
{
    private readonly ISetupDatabaseServiceProvider _setupDatabaseServiceProvider;
    private readonly SettingsFileUpdater _settingsFileUpdater;

    public SetupAdministrationService(ISetupDatabaseServiceProvider setupDatabaseServiceProvider, SettingsFileUpdater settingsFileUpdater)
    {
        _setupDatabaseServiceProvider = setupDatabaseServiceProvider;
        _settingsFileUpdater = settingsFileUpdater;
    }

    /// <summary>
    /// Example: with the authentication type set to "Windows" on a Linux host, the Windows
    /// condition fails and only CyveTor users are returned. The setting is read from a fresh
    /// settings snapshot for each user checked.
    /// </summary>
    public async Task<string[]> GetAdministratorsAsync(CancellationToken cancellationToken)
    {
        var userIds = await _setupDatabaseServiceProvider.GetRequiredService<ServerRoleDatabase>()
            .GetServerRoleMembersAsync(new(ResourceKey.Server, ServerRole.Administrator.ServerRoleId), cancellationToken)
            .ConfigureAwait(false);
        var administrators = await _setupDatabaseServiceProvider.GetRequiredService<IUserDatabase>()
            .GetAsync(UserDatabaseQuery.All.WithUserIds(userIds), cancellationToken)
            .ConfigureAwait(false);

        // With no authentication type set, or "Windows", on a Windows host only Windows users
        // count; in every other case only CyveTor users count.
        return administrators
            .Where(
                a => _settingsFileUpdater.GetSnapshot().Get<string>("web.authentication.type") is null or "Windows" && OperatingSystem.IsWindows()
                    ? a.UserType == "Windows"
                    : a.UserType == "CyveTor")
            .Select(a => a.Username)
            .ToArray();
    }
}
