// Stand-in for Active Directory off Windows, installed as the plug-in "activedirectory": the
// server's IActiveDirectoryApi answering from a JSON directory file of domains with their users
// and groups (see directory.json), read at each call from "plugins.activedirectory.directoryFile"
// in the settings, else from directory.json beside this assembly.
using System.Text.Json;
using Autofac;
using Oblatix.CyveTor.Server.ActiveDirectory;
using Oblatix.CyveTor.Shared.AppSettings;

namespace CyveTor.Stubs.ActiveDirectory;

public class ActiveDirectoryStubModule : Module
{
    protected override void Load(ContainerBuilder builder) => builder.RegisterType<JsonActiveDirectoryApi>().As<IActiveDirectoryApi>().SingleInstance();
}

public class JsonActiveDirectoryApi(GlobalAppSettings appSettings) : IActiveDirectoryApi
{
    public IEnumerable<ActiveDirectoryDomain> GetDomains() => Read().Domains.Select(a => new ActiveDirectoryDomain(a.Name)).ToArray();

    public IEnumerable<ActiveDirectoryGroup> GetGroups(string domainName)
        => FindDomain(domainName)?.Groups.Select(a => new ActiveDirectoryGroup(a.Name, a.Sid)).ToArray() ?? [];

    public IEnumerable<ActiveDirectoryUser> GetGroupUsers(string domainName, string groupSid)
    {
        var domain = FindDomain(domainName);
        var members = domain?.Groups.FirstOrDefault(a => Same(a.Sid, groupSid))?.Members ?? [];
        return domain?.Users.Where(a => members.Any(member => Same(member, a.Sid))).Select(a => ToUser(domain, a)).ToArray() ?? [];
    }

    public ActiveDirectoryUser? FindBySecurityId(string securityIdentifier)
        => Read().Domains.SelectMany(domain => domain.Users.Where(a => Same(a.Sid, securityIdentifier)).Select(a => ToUser(domain, a))).FirstOrDefault();

    private DirectoryDomain? FindDomain(string domainName) => Read().Domains.FirstOrDefault(a => Same(a.Name, domainName));

    private static ActiveDirectoryUser ToUser(DirectoryDomain domain, DirectoryUser user) => new(user.Sid, domain.Name + @"\" + user.Username, user.Name, user.Email);

    private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    private DirectoryFile Read()
    {
        var path = appSettings.GetSnapshot().Get<string>("plugins.activedirectory.directoryFile")
                   ?? Path.Combine(Path.GetDirectoryName(typeof(JsonActiveDirectoryApi).Assembly.Location)!, "directory.json");
        return JsonSerializer.Deserialize<DirectoryFile>(File.ReadAllText(path), JsonSerializerOptions.Web)!;
    }
}

/// <summary>
/// The directory file: its domains, each with its users and its groups (members by user SID).
/// </summary>
public record DirectoryFile(DirectoryDomain[] Domains);

public record DirectoryDomain(string Name, DirectoryUser[] Users, DirectoryGroup[] Groups);

public record DirectoryUser(string Sid, string Username, string Name, string? Email);

public record DirectoryGroup(string Sid, string Name, string[] Members);
