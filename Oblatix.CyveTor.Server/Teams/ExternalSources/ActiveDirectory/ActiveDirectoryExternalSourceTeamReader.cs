using Oblatix.CyveTor.Server.ActiveDirectory;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Json;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Teams.ExternalSources.ActiveDirectory;

/// <summary>
/// Reads a directory group as a team: its name, and the Windows users whose key is the SID of one
/// of its users. The directory is taken at each read, as a plug-in may provide it.
/// </summary>
public class ActiveDirectoryExternalSourceTeamReader(Func<IActiveDirectoryApi> activeDirectoryApi) : IExternalSourceTeamReader
{
    public string SourceName => ActiveDirectoryTeamSource.SourceName;

    public Task<ExternalSourceTeam?> GetAsync(ReadOnlyJsonObject sourceDetails, ServerUser[] users, CancellationToken cancellationToken)
    {
        var domainName = sourceDetails.GetString(ActiveDirectoryTeamSource.DomainNameProperty) ?? throw new ArgumentException("No domain name in " + sourceDetails);
        var groupSid = sourceDetails.GetString(ActiveDirectoryTeamSource.GroupSidProperty) ?? throw new ArgumentException("No group SID in " + sourceDetails);
        var directory = activeDirectoryApi();
        var group = directory.GetGroups(domainName).FirstOrDefault(a => a.Sid.EqualsIgnoringCase(groupSid));
        if (group is null) return Task.FromResult<ExternalSourceTeam?>(null);

        var memberSids = directory.GetGroupUsers(domainName, groupSid).Select(a => a.Sid).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var userIds = users.Where(a => a.UserType == "Windows" && memberSids.Contains(a.UserKey)).Select(a => a.UserId).ToHashSet();
        return Task.FromResult<ExternalSourceTeam?>(new ExternalSourceTeam(group.Name, userIds));
    }
}
