/*
 * Names the directory team source and its two property keys, and builds the source for a domain
 * and group SID with both values serialized as JSON under those keys.
 */
using Oblatix.CyveTor.Shared.Json;

namespace Oblatix.CyveTor.Server.Teams.ExternalSources.ActiveDirectory;

/// <summary>
/// Teams that follow a group of a directory domain.
/// </summary>
public static class ActiveDirectoryTeamSource
{
    public const string SourceName = "ActiveDirectory";
    public const string DomainNameProperty = "DomainName";
    public const string GroupSidProperty = "GroupSid";

    public static CreateExternalTeamSource CreateExternalGroupSource(string domainName, string groupSid)
        => new(SourceName, new Dictionary<string, string> { [DomainNameProperty] = domainName, [GroupSidProperty] = groupSid }.ToDotNetJson());
}
