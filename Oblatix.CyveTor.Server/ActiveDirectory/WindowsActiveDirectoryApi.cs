/*
 * Reads domains, groups and users from Active Directory through System.DirectoryServices. Each
 * result is copied into plain records before the directory objects are disposed.
 */
using System.DirectoryServices.AccountManagement;
using System.Runtime.Versioning;
using System.Security.Principal;
using Forest = System.DirectoryServices.ActiveDirectory.Forest;

namespace Oblatix.CyveTor.Server.ActiveDirectory;

/// <summary>
/// The Active Directory of the machine's forest.
/// </summary>
[SupportedOSPlatform("windows")]
public class WindowsActiveDirectoryApi : IActiveDirectoryApi
{
    public IEnumerable<ActiveDirectoryDomain> GetDomains()
    {
        using var forest = Forest.GetCurrentForest();
        // ToArray runs the query while the forest is still open; a lazy sequence would only be
        // read after disposal.
        return forest.Domains.Cast<System.DirectoryServices.ActiveDirectory.Domain>().Select(a => new ActiveDirectoryDomain(a.Name)).ToArray();
    }

    public IEnumerable<ActiveDirectoryGroup> GetGroups(string domainName)
    {
        using var context = new PrincipalContext(ContextType.Domain, domainName);
        // An empty GroupPrincipal used as the query filter matches every group in the domain.
        using var searcher = new PrincipalSearcher(new GroupPrincipal(context));
        return searcher.FindAll().OfType<GroupPrincipal>().Select(a => new ActiveDirectoryGroup(a.Name, a.Sid.Value)).ToArray();
    }

    public IEnumerable<ActiveDirectoryUser> GetGroupUsers(string domainName, string groupSid)
    {
        using var context = new PrincipalContext(ContextType.Domain, domainName);
        using var group = GroupPrincipal.FindByIdentity(context, IdentityType.Sid, groupSid);
        // GetMembers(true) also takes members of nested groups. Non-user members are dropped, and
        // an unknown group SID gives an empty list.
        return group?.GetMembers(true).OfType<UserPrincipal>().Select(ToUser).ToArray() ?? [];
    }

    public ActiveDirectoryUser? FindBySecurityId(string securityIdentifier)
    {
        // No domain name is given, so the default domain context is searched.
        using var context = new PrincipalContext(ContextType.Domain);
        using var user = UserPrincipal.FindByIdentity(context, IdentityType.Sid, securityIdentifier);
        return user is null ? null : ToUser(user);
    }

    private static ActiveDirectoryUser ToUser(UserPrincipal user)
        => new(user.Sid.Value, user.Sid.Translate(typeof(NTAccount)).Value, user.DisplayName ?? user.Name, user.EmailAddress);
}
