using System.Net.Http.Json;
using System.Text.Json;
using CyveTor.Stubs.Jira;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Oblatix.CyveTor.Server.Plugins.TagSources;
using Oblatix.CyveTor.Server.Security.SecurityTypes;
using Oblatix.CyveTor.Shared.AppSettings;

namespace CyveTor.Server.Tests;

/// <summary>
/// The Jira plug-in on a running server against the Jira stand-in (stubs/Jira) started in-process.
/// </summary>
public sealed class JiraTests : RunningServerTests, IAsyncLifetime
{
    private const string Admin = "admin@example.com";
    private const string User = "user@example.com";
    private WebApplication _stub = null!;
    private JiraStore _jira = null!;
    private string _stubUrl = null!;

    protected override void InstallPlugins(string pluginsDir)
    {
        var built = Path.Combine(AppContext.BaseDirectory, "Plugins", "jira");
        foreach (var file in Directory.GetFiles(built, "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(pluginsDir, "jira", Path.GetRelativePath(built, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target);
        }
    }

    private async Task StartAsync(bool isCloud)
    {
        _stubUrl = $"http://localhost:{ServerStartTests.FreePort()}";
        _stub = JiraStub.Build(["--urls", _stubUrl, Path.Combine(AppContext.BaseDirectory, "jira.json")]);
        await _stub.StartAsync();
        _jira = _stub.Services.GetRequiredService<JiraStore>();
        await UpdateSettingsAsync(a =>
        {
            a.Update("jira.cloudApiUrl", _stubUrl);
            a.Update("jira.cloudAuthUrl", _stubUrl);
        });

        await Get<ISecurityService>().AddAdministratorAsync(Admin, Password, false, false, CancellationToken.None);
        await SignInAsync(Admin, Password);
        var saved = await PostAsync("configure", new { isCloud, serverUrl = isCloud ? null : _stubUrl, clientId = "cyvetor-client", clientSecret = "cyvetor-secret" });
        Assert.Equal("/ui-api/plugins/jira/adminConnect", saved.GetProperty("url").GetString());
    }

    private async Task<JsonElement> PostAsync(string action, object body)
    {
        var response = await Client.PostAsJsonAsync("/ui-api/plugins/jira/" + action, body);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<JsonElement>();
    }

    /// <summary>The OAuth round trip through the stand-in, signed in there as the Jira account.</summary>
    private async Task<string> ConnectAsync(string action, string accountId)
    {
        await Client.GetAsync($"{_stubUrl}/login?user={Uri.EscapeDataString(accountId)}");
        var response = await Client.GetAsync("/ui-api/plugins/jira/" + action);
        return response.RequestMessage!.RequestUri!.PathAndQuery;
    }

    private async Task SaveSettingsAsync(bool syncToJira)
    {
        await PostAsync("settings", new { startingTags = "Jira", showResolved = false, assigned = false, syncToJira });
        for (var i = 0; i < 100 && (await GetTagsAsync()).Length == 0; i++) await Task.Delay(50);
    }

    private async Task<string[][]> GetTagsAsync()
        => (await Get<TagSourceService>().GetTagCombinationsAsync(CancellationToken.None).ToArrayAsync()).Select(a => a.Tags).ToArray();

    /// <summary>The administrator connected, settings saved with sync on, and a user connected who uploaded today's tagged time.</summary>
    private async Task SetUpSyncAsync(bool isCloud, string accountId)
    {
        await StartAsync(isCloud);
        await ConnectAsync("adminConnect", "admin-1");
        await SaveSettingsAsync(true);
        await CreateActivatedUserAsync(User);
        await SignInAsync(User, Password);
        Assert.Equal("/private/connections", await ConnectAsync("oauth", accountId));
        var day = DateTime.Today.ToString("yyyy-MM-dd");
        (await Client.PostAsync("/api/legacyTimelines", new StringContent($$"""
            {"schemaName":"CyveTor/Tags","environment":{"environmentId":"laptop-1"},
             "groups":[{"id":"t1","displayName":"Jira","displayKey":"Jira"},{"id":"t2","displayName":"WEB-1 Fix the login page","displayKey":"WEB-1 Fix the login page"}],
             "groupLists":[{"id":"l1","groupIds":["t1","t2"]}],
             "activities":[{"displayName":"Login","groupListId":"l1","startTime":"{{day}}T09:00:00","endTime":"{{day}}T10:30:00"}]}
            """, System.Text.Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
        await SignInAsync(Admin, Password);
    }

    /// <summary>A worklog Jira holds already, as the plug-in writes them (Cloud: with CyveTor's property).</summary>
    private StoredWorklog AddWorklog(string accountId, DateTimeOffset started, string comment, bool cyveTorProperty)
        => _jira.Write(new StoredWorklog(Interlocked.Increment(ref _jira.LastWorklogId), "WEB-1", _jira.Data.Users.Single(a => a.AccountId == accountId)),
            JsonSerializer.SerializeToElement(new { comment, started = started.ToString("yyyy-MM-dd'T'HH:mm:ss.fffzzz", System.Globalization.CultureInfo.InvariantCulture), timeSpentSeconds = 3600,
                properties = cyveTorProperty ? new[] { new { key = "CyveTor", value = new { source = "CyveTor" } } } : null }));

    public new async Task DisposeAsync()
    {
        await base.DisposeAsync();
        if (_stub is not null) await _stub.DisposeAsync();
    }

    // J59: configured for Jira Server, the administrator connects through the OAuth round trip and
    // lands on the settings, which show the connected account; the card offers the settings.
    [Fact]
    public async Task ServerConfiguredAndAdministratorConnected()
    {
        await StartAsync(false);
        Assert.Equal("/private/administration/connections/jira/settings", await ConnectAsync("adminConnect", "admin-1"));
        Assert.Contains("admin@example.com", await Client.GetStringAsync("/ui-api/plugins/jira/settings"));
        Assert.Contains("/private/administration/connections/jira/settings", await Client.GetStringAsync("/ui-api/connections/configuration"));
    }

    // J59: configured for Jira Cloud, connected and settings saved, the open issues of the
    // projects are offered as tags after the starting tag.
    [Fact]
    public async Task CloudIssuesAreOfferedAsTags()
    {
        await StartAsync(true);
        await ConnectAsync("adminConnect", "admin-1");
        await SaveSettingsAsync(false);
        Assert.Equal([["Jira", "WEB-2 New pricing page"], ["Jira", "WEB-1 Fix the login page"]], await GetTagsAsync());
    }

    // J59: a user's time tagged with an issue is synced to a worklog of the user (a Jira Server
    // user key with a '+'); a second sync changes nothing, and the report lists the one run.
    [Fact]
    public async Task TaggedTimeIsSyncedToWorklogsOnce()
    {
        await SetUpSyncAsync(false, "dev+3");
        await PostAsync("sync", new { });
        var worklog = Assert.Single(_jira.Worklogs.Values);
        Assert.Equal(("WEB-1", "dev+3", 5400, ""), (worklog.IssueKey, worklog.Author.AccountId, worklog.TimeSpentSeconds, worklog.Comment));
        Assert.Equal(DateTime.Today, worklog.StartedAt.DateTime);

        await PostAsync("sync", new { });
        Assert.Equal([worklog], _jira.Worklogs.Values);
        var reports = await Client.GetFromJsonAsync<JsonElement>("/ui-api/plugins/jira/reports");
        Assert.Equal(1, reports.GetProperty("reports").EnumerateArray().Single().GetProperty("numberOfTags").GetInt32());
    }

    // On Jira Server a worklog added with the " [CyveTor]" mark but not yet recorded (the run
    // stopped in between) is taken over by the next sync, not left beside a second one.
    [Fact]
    public async Task ServerWorklogAddedButNotRecordedIsTakenOver()
    {
        await SetUpSyncAsync(false, "dev+3");
        AddWorklog("dev+3", new DateTimeOffset(DateTime.Today), " [CyveTor]", false);
        await PostAsync("sync", new { });
        var worklog = Assert.Single(_jira.Worklogs.Values);
        Assert.Equal((5400, ""), (worklog.TimeSpentSeconds, worklog.Comment));
    }

    // On Jira Cloud the worklogs read a day before the synced days (here: sync turned on today)
    // are left as they are, not deleted for having no time of the synced days.
    [Fact]
    public async Task CloudSyncLeavesWorklogsBeforeTheSyncedDays()
    {
        await SetUpSyncAsync(true, "user-2");
        var yesterday = AddWorklog("user-2", new DateTimeOffset(DateTime.Today.AddDays(-1).AddHours(12)), "", true);
        await PostAsync("sync", new { });
        Assert.Equal([yesterday.Id, yesterday.Id + 1], _jira.Worklogs.Keys.Order());
        Assert.Equal(5400, _jira.Worklogs[yesterday.Id + 1].TimeSpentSeconds);
    }

    // J59: the user connects again (still their own account) and disconnects (the card is gone);
    // removed, the configuration, tags and reports go.
    [Fact]
    public async Task DisconnectAndRemoveClearTheData()
    {
        await SetUpSyncAsync(false, "user-2");
        await PostAsync("sync", new { });
        await SignInAsync(User, Password);
        Assert.Equal("/private/connections", await ConnectAsync("oauth", "user-2"));
        Assert.Contains("/ui-api/plugins/jira/disconnect", await Client.GetStringAsync("/ui-api/connections"));
        await PostAsync("disconnect", new { });
        Assert.DoesNotContain("/ui-api/plugins/jira/disconnect", await Client.GetStringAsync("/ui-api/connections"));

        await SignInAsync(Admin, Password);
        await PostAsync("remove", new { });
        Assert.Null(Get<GlobalAppSettings>().GetSnapshot().Get<object>("plugins.jira"));
        Assert.Empty(await GetTagsAsync());
        Assert.Empty((await Client.GetFromJsonAsync<JsonElement>("/ui-api/plugins/jira/reports")).GetProperty("reports").EnumerateArray());
    }
}
