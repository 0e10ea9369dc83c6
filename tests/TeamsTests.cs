using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Autofac.Features.Indexed;
using Oblatix.CyveTor.Server.Storage.StorageLocations;
using Oblatix.CyveTor.Server.Teams.ExternalSources;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Users;

namespace CyveTor.Server.Tests;

/// <summary>
/// Teams, primary teams and the directory on a running server with the directory stand-in
/// (stubs/ActiveDirectory) installed, its directory file written by each test.
/// </summary>
public sealed class TeamsTests : RunningServerTests
{
    private const string Alice = "S-1-5-21-1-1-1-1101", Bob = "S-1-5-21-1-1-1-1102", Carol = "S-1-5-21-1-1-1-1103";
    private const string Developers = "S-1-5-21-1-1-1-2101", Support = "S-1-5-21-1-1-1-2102";
    private string _directoryFile = null!;

    protected override void InstallPlugins(string pluginsDir)
    {
        var built = Path.Combine(AppContext.BaseDirectory, "Plugins", "activedirectory");
        Directory.CreateDirectory(Path.Combine(pluginsDir, "activedirectory"));
        foreach (var file in Directory.GetFiles(built))
            File.Copy(file, Path.Combine(pluginsDir, "activedirectory", Path.GetFileName(file)));
        _directoryFile = Path.Combine(pluginsDir, "directory.json");
    }

    /// <summary>The test's directory file set in the settings, then the administrator signed in.</summary>
    private async Task StartAsync()
    {
        WriteDirectory([Alice, Bob, Carol], [Alice]);
        await UpdateSettingsAsync(updater => updater.Update("plugins.activedirectory.directoryFile", _directoryFile));
        await SignInAsAdministratorAsync();
    }

    private void WriteDirectory(string[] developers, string[] support) => File.WriteAllText(_directoryFile, JsonSerializer.Serialize(new
    {
        domains = new object[]
        {
            new
            {
                name = "CORP",
                users = new[] { (Alice, "alice", "Alice Archer"), (Bob, "bob", "Bob Baker"), (Carol, "carol", "Carol Cooper") }
                    .Select(a => new { sid = a.Item1, username = a.Item2, name = a.Item3, email = a.Item2 + "@corp.example" }),
                groups = new[] { new { sid = Support, name = "Support", members = support }, new { sid = Developers, name = "Developers", members = developers } }
            },
            new { name = "LAB", users = Array.Empty<object>(), groups = Array.Empty<object>() }
        }
    }));

    private async Task<T> SendAsync<T>(string requestName, object request) => (await SendAsync(requestName, request)).Deserialize<T>(JsonSerializerOptions.Web)!;

    private Task<ServerUser> SaveWindowsUserAsync(string sid, string username)
        => Get<IUserDatabase>().SaveAsync(ServerUser.CreateNew("Windows", sid, @"CORP\" + username, username), CancellationToken.None);

    private async Task<Team[]> CreateTeamsAsync(params string[] groupSids)
    {
        foreach (var groupSid in groupSids)
            await SendAsync("CreateActiveDirectoryTeamRequest", new { domainName = "CORP", groupSid });
        return await Get<TeamDatabase>().GetAllAsync(CancellationToken.None);
    }

    private async Task<int?> WaitForPrimaryTeamAsync(int userId, int? teamId)
    {
        ServerUser? user = null;
        for (var i = 0; i < 400 && (user = await Get<IUserDatabase>().GetUserAsync(userId, CancellationToken.None))!.PrimaryTeamId != teamId; i++) await Task.Delay(50);
        return user!.PrimaryTeamId;
    }

    private async Task<int[]> WaitForMembersAsync(int teamId, params int[] userIds)
    {
        Team? team = null;
        for (var i = 0; i < 400 && !(team = await Get<TeamDatabase>().GetAsync(teamId, CancellationToken.None))!.Members.Select(a => a.UserId).SequenceEqual(userIds); i++) await Task.Delay(50);
        return team!.Members.Select(a => a.UserId).ToArray();
    }

    private sealed record DomainList(string[] Domains);

    private sealed record Group(string Name, string Sid, string DomainName);

    private sealed record GroupList(Group[] Groups);

    private sealed record User(string Name, string Sid);

    private sealed record UserList(User[] ActiveDirectoryUsers);

    // J29: the directory's domains, a domain's groups and a group's users are listed through the
    // plug-in's directory, sorted by name.
    [Fact]
    public async Task DirectoryDomainsGroupsAndUsersAreListed()
    {
        await StartAsync();
        Assert.Equal(["CORP", "LAB"], (await SendAsync<DomainList>("GetActiveDirectoryDomainsRequest", new { })).Domains);
        Assert.Equal([new Group("Developers", Developers, "CORP"), new Group("Support", Support, "CORP")],
            (await SendAsync<GroupList>("GetActiveDirectoryGroupsRequest", new { domainName = "CORP" })).Groups);
        Assert.Equal([new User("Alice Archer", Alice), new User("Bob Baker", Bob), new User("Carol Cooper", Carol)],
            (await SendAsync<UserList>("GetActiveDirectoryUsersForGroupRequest", new { domainName = "CORP", groupSid = Developers })).ActiveDirectoryUsers);
        Assert.Empty((await SendAsync<UserList>("GetActiveDirectoryUsersForGroupRequest", new { domainName = "LAB", groupSid = Developers })).ActiveDirectoryUsers);
    }

    // J29: a team made from a group is named after it and holds the group's members who are
    // server users; a second team of that name is refused. The hourly refresh follows the group.
    [Fact]
    public async Task TeamFromAGroupHoldsTheMembersWhoAreUsersAndFollowsTheGroup()
    {
        await StartAsync();
        var alice = await SaveWindowsUserAsync(Alice, "alice");
        var bob = await SaveWindowsUserAsync(Bob, "bob");

        var team = (await CreateTeamsAsync(Developers)).Single();
        Assert.Equal(("Developers", "ActiveDirectory"), (team.Name, team.Source!.Name));
        Assert.Equal([new TeamMember(alice.UserId), new TeamMember(bob.UserId)], team.Members);
        Assert.False((await Client.PostAsJsonAsync("/ui-api/requests/CreateActiveDirectoryTeamRequest", new { domainName = "CORP", groupSid = Developers })).IsSuccessStatusCode);
        Assert.Single(await Get<TeamDatabase>().GetAllAsync(CancellationToken.None));

        WriteDirectory([Bob, Carol], [Alice]);
        await Get<ExternalSourceTeamRefreshService>().RefreshAllTeamsAsync(TimeSpan.Zero, CancellationToken.None).ToArrayAsync();
        Assert.Equal([new TeamMember(bob.UserId)], (await Get<TeamDatabase>().GetAsync(team.TeamId, CancellationToken.None))!.Members);
    }

    // J29: a user's save refreshes the teams of groups at once: a user the directory put in a
    // group after the team was made joins it when the directory refresh saves them, and leaves it
    // on the next save once the group drops them.
    [Fact]
    public async Task SavedUserJoinsAndLeavesTheTeamsOfTheirGroups()
    {
        await StartAsync();
        WriteDirectory([Bob], [Alice]);
        var alice = await SaveWindowsUserAsync(Alice, "old");
        var team = (await CreateTeamsAsync(Developers)).Single();
        Assert.Empty(team.Members);

        WriteDirectory([Alice, Bob], [Alice]);
        await SendAsync("RefreshUserDetailsFromActiveDirectoryRequest", new { userId = alice.UserId });
        Assert.Equal([alice.UserId], await WaitForMembersAsync(team.TeamId, alice.UserId));

        WriteDirectory([Bob], [Alice]);
        await Get<IUserDatabase>().SaveAsync(alice, CancellationToken.None);
        Assert.Empty(await WaitForMembersAsync(team.TeamId));
    }

    // J29: members whose user is gone or marked as deleted are dropped from the teams a second
    // after a team's save.
    [Fact]
    public async Task MembersWithoutAUserAreDroppedFromTheTeams()
    {
        var alice = await SaveWindowsUserAsync(Alice, "alice");
        var bob = await Get<IUserDatabase>().SaveAsync((await SaveWindowsUserAsync(Bob, "bob")).Delete(), CancellationToken.None);
        var team = await Get<TeamDatabase>().SaveAsync(new Team { Name = "Sales", Members = [new(alice.UserId), new(bob.UserId), new(99, "device")] }, CancellationToken.None);
        Assert.Equal([alice.UserId], await WaitForMembersAsync(team.TeamId, alice.UserId));
    }

    // J28: an administrator sets a user's primary team to a team of theirs and clears it; a team
    // the user is not in is refused. Saved teams give their members one (the lowest) at once.
    [Fact]
    public async Task PrimaryTeamIsSetAndCleared()
    {
        await StartAsync();
        var alice = await SaveWindowsUserAsync(Alice, "alice");
        var bob = await SaveWindowsUserAsync(Bob, "bob");
        var teams = await CreateTeamsAsync(Developers, Support);
        Assert.Equal(teams[0].TeamId, await WaitForPrimaryTeamAsync(alice.UserId, teams[0].TeamId));
        Assert.Equal(teams[0].TeamId, await WaitForPrimaryTeamAsync(bob.UserId, teams[0].TeamId));

        await SendAsync("SetPrimaryTeamRequest", new { userId = alice.UserId, teamId = teams[1].TeamId });
        Assert.Equal(teams[1].TeamId, (await Get<IUserDatabase>().GetUserAsync(alice.UserId, CancellationToken.None))!.PrimaryTeamId);
        await SendAsync("SetPrimaryTeamRequest", new { userId = bob.UserId, teamId = teams[1].TeamId });
        Assert.Equal(teams[0].TeamId, (await Get<IUserDatabase>().GetUserAsync(bob.UserId, CancellationToken.None))!.PrimaryTeamId);
        await SendAsync("SetPrimaryTeamRequest", new { userId = alice.UserId, teamId = (int?)null });
        Assert.Null((await Get<IUserDatabase>().GetUserAsync(alice.UserId, CancellationToken.None))!.PrimaryTeamId);
    }

    // J28: when a user leaves the team that is their primary one, the updater, started by the
    // team's save, picks their next team.
    [Fact]
    public async Task LeavingThePrimaryTeamMovesItToTheNextTeam()
    {
        await StartAsync();
        var alice = await SaveWindowsUserAsync(Alice, "alice");
        var teams = await CreateTeamsAsync(Developers, Support);
        Assert.Equal(teams[0].TeamId, await WaitForPrimaryTeamAsync(alice.UserId, teams[0].TeamId));

        WriteDirectory([Bob, Carol], [Alice]);
        await Get<TeamDatabase>().SaveAsync(teams[0].RemoveMember(alice.UserId), CancellationToken.None);
        Assert.Equal(teams[1].TeamId, await WaitForPrimaryTeamAsync(alice.UserId, teams[1].TeamId));
    }

    // J29: a Windows user's name, account name and e-mail are refreshed from the directory.
    [Fact]
    public async Task UserDetailsAreRefreshedFromTheDirectory()
    {
        await StartAsync();
        var alice = await SaveWindowsUserAsync(Alice, "old");
        await SendAsync("RefreshUserDetailsFromActiveDirectoryRequest", new { userId = alice.UserId });
        var refreshed = (await Get<IUserDatabase>().GetUserAsync(alice.UserId, CancellationToken.None))!;
        Assert.Equal((@"CORP\alice", "Alice Archer", "alice@corp.example"), (refreshed.Username, refreshed.DisplayName, refreshed.Email));
    }

    // J30: the access screens' team names by resource id; ids of no team are named as unknown.
    [Fact]
    public async Task TeamNamesAreGivenForResourceIds()
    {
        var team = await Get<TeamDatabase>().SaveAsync(new Team { Name = "Sales" }, CancellationToken.None);
        var names = await Get<IIndex<ResourceType, IResourceNameProvider>>()[ResourceType.Team]
            .GetResourceNamesAsync([team.TeamId.ToString(), "99", "x"], CancellationToken.None);
        Assert.Equal(new Dictionary<string, string> { [team.TeamId.ToString()] = "Sales", ["99"] = "(unknown team)", ["x"] = "(unknown team)" }, names);
    }
}
