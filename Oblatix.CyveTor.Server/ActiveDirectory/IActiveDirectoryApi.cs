namespace Oblatix.CyveTor.Server.ActiveDirectory;

/// <summary>
/// The directory the server reads domains, groups and users from.
/// </summary>
public interface IActiveDirectoryApi
{
    IEnumerable<ActiveDirectoryDomain> GetDomains();

    IEnumerable<ActiveDirectoryGroup> GetGroups(string domainName);

    /// <summary>
    /// The users in a group; none for an unknown group.
    /// </summary>
    IEnumerable<ActiveDirectoryUser> GetGroupUsers(string domainName, string groupSid);

    ActiveDirectoryUser? FindBySecurityId(string securityIdentifier);
}
