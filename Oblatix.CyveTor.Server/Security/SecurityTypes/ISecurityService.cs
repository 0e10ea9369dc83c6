namespace Oblatix.CyveTor.Server.Security.SecurityTypes;

/// <summary>
/// The sign-in type's own user handling.
/// </summary>
public interface ISecurityService
{
    Task<AddAdministratorResult> AddAdministratorAsync(string username, string password, bool updateUserIfExists, bool logToConsole, CancellationToken cancellationToken);
}
