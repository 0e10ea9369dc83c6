using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using CyveTor.Stubs.Scoro;
using Microsoft.AspNetCore.Builder;
using Oblatix.CyveTor.Server.Plugins.TagSources;
using Oblatix.CyveTor.Shared.AppSettings;

namespace CyveTor.Server.Tests;

/// <summary>
/// The Scoro plug-in on a running server against the Scoro stand-in (stubs/Scoro).
/// </summary>
public sealed class ScoroTests : RunningServerTests
{
    private static readonly string Today = DateTime.Now.ToString("yyyy-MM-dd");
    private static readonly object Configuration = new { companyId = "acme", subDomain = "acme", apiKey = "key" };
    private int _scoroPort;

    protected override void InstallPlugins(string pluginsDir) => PluginsTests.Install(pluginsDir, false);

    /// <summary>
    /// The stand-in with a user, open tasks, one completed 2 and one 30 days ago, and today's time
    /// entries of Design and Review for user 7 and of Design for user 8; the plug-in points at it.
    /// </summary>
    private async Task<WebApplication> StartScoroAsync()
    {
        var dataFile = Path.GetTempFileName();
        File.WriteAllText(dataFile, $$"""
            {"company_account_id":"acme","api_key":"key","users":[{"user_id":7,"username":"ann","password":"pw"}],
             "projects":[{"project_id":1,"project_name":"Website"}],
             "tasks":[{"event_id":11,"event_name":"Design","project_id":1,"is_completed":false},
                      {"event_id":12,"event_name":"Build","project_id":1,"is_completed":false},
                      {"event_id":13,"event_name":"Review","project_id":1,"is_completed":true,"datetime_completed":"{{DateTime.Now.AddDays(-2):s}}"},
                      {"event_id":14,"event_name":"Launch","project_id":1,"is_completed":true,"datetime_completed":"{{DateTime.Now.AddDays(-30):s}}"}],
             "time_entries":[{"time_entry_id":1,"event_id":11,"user_id":7,"start_datetime":"{{Today}}T09:00:00","duration":"00:30:00"},
                             {"time_entry_id":2,"event_id":13,"user_id":7,"start_datetime":"{{Today}}T12:00:00","duration":"00:45:00"},
                             {"time_entry_id":3,"event_id":11,"user_id":8,"start_datetime":"{{Today}}T09:00:00","duration":"00:20:00"}]}
            """);
        _scoroPort = ServerStartTests.FreePort();
        var scoro = ScoroStub.Build(["--urls", $"http://localhost:{_scoroPort}", dataFile]);
        await scoro.StartAsync();
        await UpdateSettingsAsync(a => a.Update("plugins.scoro.serviceUrl", $"http://localhost:{_scoroPort}"));
        return scoro;
    }

    private async Task<JsonElement> ScoroAsync(string action, object body)
    {
        var response = await Client.PostAsJsonAsync($"/ui-api/plugins/scoro/{action}", body);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<JsonElement>();
    }

    private async Task ConfigureAsync()
    {
        await SignInAsAdministratorAsync();
        await ScoroAsync("configure", Configuration);
        await ScoroAsync("settings", new { resolvedWithinDays = 7, startingTags = "Scoro" });
    }

    /// <summary>
    /// A user signed in to Scoro uploads today tagged Design 1 h, Build 30 min and Nope (no such
    /// task) 15 min; the administrator syncs.
    /// </summary>
    private async Task SyncTaggedDayAsync()
    {
        await ConfigureAsync();
        await CreateActivatedUserAsync("user@example.com");
        await SignInAsync("user@example.com", Password);
        await ScoroAsync("connect", new { account = "ann", password = "pw" });
        var day = $$"""
            {"schemaName":"CyveTor/Tags","environment":{"environmentId":"laptop-1"},
             "groups":[{"id":"t1","displayName":"Scoro","displayKey":"Scoro"},{"id":"t2","displayName":"Design","displayKey":"Design"},
                       {"id":"t3","displayName":"Build","displayKey":"Build"},{"id":"t4","displayName":"Nope","displayKey":"Nope"}],
             "groupLists":[{"id":"l1","groupIds":["t1","t2"]},{"id":"l2","groupIds":["t1","t3"]},{"id":"l3","groupIds":["t1","t4"]}],
             "activities":[{"displayName":"Scoro, Design","groupListId":"l1","startTime":"{{Today}}T09:00:00","endTime":"{{Today}}T10:00:00"},
                           {"displayName":"Scoro, Build","groupListId":"l2","startTime":"{{Today}}T10:00:00","endTime":"{{Today}}T10:30:00"},
                           {"displayName":"Scoro, Nope","groupListId":"l3","startTime":"{{Today}}T11:00:00","endTime":"{{Today}}T11:15:00"}]}
            """;
        (await Client.PostAsync("/api/legacyTimelines", new StringContent(day, Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
        await SignInAsync("admin@example.com", Password);
        await ScoroAsync("sync", new { });
    }

    // J62: the API key test passes the right key and fails a wrong one; a user signs in to Scoro
    // with the right password only, and then has a Scoro card.
    [Fact]
    public async Task ApiKeyIsTestedAndUserSignsIn()
    {
        await using var scoro = await StartScoroAsync();
        await SignInAsAdministratorAsync();
        Assert.Equal(JsonValueKind.Null, (await ScoroAsync("testconnection", Configuration)).GetProperty("errorMessages").ValueKind);
        var wrong = await ScoroAsync("testconnection", new { companyId = "acme", subDomain = "acme", apiKey = "wrong" });
        Assert.Equal("apiKey", wrong.GetProperty("errorMessages")[0].GetProperty("fieldId").GetString());
        await ScoroAsync("configure", Configuration);

        await CreateActivatedUserAsync("user@example.com");
        await SignInAsync("user@example.com", Password);
        Assert.Equal("password", (await ScoroAsync("connect", new { account = "ann", password = "bad" })).GetProperty("errorMessages")[0].GetProperty("fieldId").GetString());
        Assert.DoesNotContain("/ui-api/plugins/scoro/disconnect", await Client.GetStringAsync("/ui-api/connections"));
        await ScoroAsync("connect", new { account = "ann", password = "pw" });
        Assert.Contains("/ui-api/plugins/scoro/disconnect", await Client.GetStringAsync("/ui-api/connections"));
    }

    // J62: open tasks and those completed within the chosen days are offered as tags after the
    // starting tag; the task completed 30 days ago is not.
    [Fact]
    public async Task OpenAndRecentlyCompletedTasksAreOfferedAsTags()
    {
        await using var scoro = await StartScoroAsync();
        await ConfigureAsync();
        Assert.Equal([["Scoro", "Design"], ["Scoro", "Build"], ["Scoro", "Review"]],
            (await Get<TagSourceService>().GetTagCombinationsAsync(CancellationToken.None).ToArrayAsync()).Select(a => a.Tags).ToArray());
    }

    // J62: tagged time becomes the user's time entries: Design changed to 1 h, Build created,
    // Review (no time left) deleted; the other user's entry stays. The sync report lists the run,
    // its 3 changes and the missing task as its one error.
    [Fact]
    public async Task TaggedTimeIsSyncedToTimeEntriesAndReported()
    {
        await using var scoro = await StartScoroAsync();
        await SyncTaggedDayAsync();

        using var client = new HttpClient();
        var response = await client.PostAsJsonAsync($"http://localhost:{_scoroPort}/api/v2/timeEntries/list", new { company_account_id = "acme", apiKey = "key" });
        var entries = (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("data").EnumerateArray()
            .Select(a => (a.GetProperty("event_id").GetInt32(), a.GetProperty("user_id").GetInt32(), a.GetProperty("duration").GetString())).Order();
        Assert.Equal([(11, 7, "01:00:00"), (11, 8, "00:20:00"), (12, 7, "00:30:00")], entries);

        var report = (await Client.GetFromJsonAsync<JsonElement>("/ui-api/plugins/scoro/reports")).GetProperty("reports").EnumerateArray().Single();
        Assert.Equal((4, 1), (report.GetProperty("numberOfTags").GetInt32(), report.GetProperty("numberOfErrors").GetInt32()));
        var items = (await Client.GetFromJsonAsync<JsonElement>($"/ui-api/plugins/scoro/reports/{report.GetProperty("id")}")).GetProperty("items");
        var missing = items.EnumerateArray().Single(a => a.GetProperty("exception").ValueKind != JsonValueKind.Null);
        Assert.Equal("Nope [#0]", missing.GetProperty("scoroTaskText").GetString());
        Assert.Contains("Task not found in Scoro", missing.GetProperty("exception").GetString());
    }
}
