/*
 * Finds Windows users by name or security identifier and reads their details; every member is
 * marked as supported on Windows only.
 */
using System.Runtime.Versioning;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users;

public interface IWindowsUserFinder
{
    [SupportedOSPlatform("windows")]
    WindowsUser? Find(string username);

    [SupportedOSPlatform("windows")]
    WindowsUser? FindBySecurityId(string securityIdentifier);

    [SupportedOSPlatform("windows")]
    Task<UserDetails?> GetUserDetailsAsync(string securityIdentifier, CancellationToken cancellationToken);
}
