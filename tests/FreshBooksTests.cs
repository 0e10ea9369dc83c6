/*
 * Tests the FreshBooks plug-in on a running server against a FreshBooks stub web app that is
 * started per test from a JSON data file. ConnectAsync has to run first. It starts the stub,
 * points the plug-in's ApiUrl setting at it, signs in, configures the client credentials and
 * completes the OAuth redirect. It also gets its own bearer token so the tests can change and read
 * the stub's data directly. The tests then check the tags offered from projects and services, and
 * the time entries and reports that a sync produces.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Autofac;
using CyveTor.Stubs.FreshBooks;
using Microsoft.AspNetCore.Builder;
using Oblatix.CyveTor.Server.Plugins.TagSources;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;

namespace CyveTor.Server.Tests;

/// <summary>
/// The FreshBooks plug-in on a running server against the FreshBooks stand-in (stubs/FreshBooks):
/// connected, its projects are offered as tags, and tagged time is synced to time entries.
/// </summary>
public sealed class FreshBooksTests : RunningServerTests, IAsyncLifetime
{
    /// <summary>
    /// Initial stub data. The client id and secret must match what ConnectAsync configures. The
    /// user's email is the one shown as connected, and business 77 appears in the stub's URLs.
    /// Project 1 has client 9 and service 10, while project 2 has neither, so it yields only a
    /// project tag. There are no time entries, so a sync's result can be read back as the only
    /// entry.
    /// </summary>
    private const string Data = """
        {"client_id":"client-1","client_secret":"secret-1","user":{"id":501,"email":"admin@example.com","business_id":77,"account_id":"acc77"},
         "projects":[{"id":1,"title":"Website","client_id":9,"services":[{"id":10,"name":"Design"}],"members":[{"id":501,"email":"admin@example.com"}]},
                     {"id":2,"title":"Internal","services":[],"members":[{"id":501,"email":"admin@example.com"}]}],
         "clients":[{"id":9,"organization":"Acme"}],"time_entries":[]}
        """;

    /// <summary>
    /// Assigned only by ConnectAsync and stopped in DisposeAsync.
    /// </summary>
    private WebApplication _stub = null!;
    /// <summary>
    /// Talks to the stub directly, bypassing the server. It carries the stub's bearer token once
    /// ConnectAsync has finished.
    /// </summary>
    private HttpClient _stubClient = null!;

    /// <summary>
    /// Supplies the plug-ins to the running server through PluginsTests.Install.
    /// </summary>
    protected override void InstallPlugins(string pluginsDir) => PluginsTests.Install(pluginsDir, false);

    /// <summary>
    /// The stand-in started and its address set, the administrator signed in, the plug-in configured
    /// and connected through its OAuth redirect.
    /// </summary>
    private async Task ConnectAsync()
    {
        var dataFile = Path.GetTempFileName();
        File.WriteAllText(dataFile, Data);
        var port = ServerStartTests.FreePort();
        // The stub takes its listen URL and the data file path as command-line arguments.
        _stub = FreshBooksStub.Build(["--urls", $"http://localhost:{port}", dataFile]);
        await _stub.StartAsync();
        _stubClient = new HttpClient { BaseAddress = new Uri($"http://localhost:{port}") };
        // The plug-in calls whatever ApiUrl is set, so this routes all its FreshBooks traffic to
        // the stub.
        await UpdateSettingsAsync(a => a.Update("plugins.freshBooks.ApiUrl", $"http://localhost:{port}"));

        await SignInAsAdministratorAsync();
        // Before credentials are configured, the connections configuration offers no OAuth link
        // for the plug-in; after the configure call the next assertion expects one.
        Assert.DoesNotContain("/ui-api/plugins/freshbooks/oauth", await Client.GetStringAsync("/ui-api/connections/configuration"));
        (await Client.PostAsJsonAsync("/ui-api/plugins/freshbooks/configure", new { clientId = "client-1", clientSecret = "secret-1" })).EnsureSuccessStatusCode();
        Assert.Contains("/ui-api/plugins/freshbooks/oauth", await Client.GetStringAsync("/ui-api/connections/configuration"));
        // Simulates the browser returning from the authorization page; the plug-in's connection is
        // checked through the text it then reports.
        await Client.GetAsync("/ui-api/plugins/freshbooks/redirect?code=granted");
        Assert.Contains("Connected as admin@example.com", await Client.GetStringAsync("/ui-api/connections/configuration"));

        // A separate token from the stub's token endpoint, so this test client can PUT, DELETE and
        // GET on the stub's API like an authorized caller.
        var token = await (await _stubClient.PostAsJsonAsync("/auth/oauth/token",
            new { grant_type = "authorization_code", code = "test", client_id = "client-1", client_secret = "secret-1" })).Content.ReadFromJsonAsync<JsonElement>();
        _stubClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.GetProperty("access_token").GetString());
    }

    /// <summary>
    /// Redeclaring DisposeAsync with `new` on a class that itself lists IAsyncLifetime makes this
    /// method the interface's implementation. The base cleanup runs first, and then the stub is
    /// stopped and disposed.
    /// </summary>
    public new async Task DisposeAsync()
    {
        await base.DisposeAsync();
        await _stub.StopAsync();
        await _stub.DisposeAsync();
    }

    /// <summary>
    /// Drains the tag source service's combinations and keeps only each combination's Tags. Order
    /// and grouping stay as the service yields them, which is what the Equal assertions compare.
    /// </summary>
    private async Task<string[][]> GetTagsAsync()
        => (await Get<TagSourceService>().GetTagCombinationsAsync(CancellationToken.None).ToArrayAsync()).Select(a => a.Tags).ToArray();

    // J61: once connected, each project and project+service is offered as a tag, with the client's
    // name once the settings say so; a project changed in FreshBooks shows after the last-hour
    // refresh.
    [Fact]
    public async Task ProjectsAndServicesAreOfferedAsTags()
    {
        await ConnectAsync();
        // A project becomes "Title [#projectId]". Each service becomes a two-tag combination: the
        // project title plus "Service [#projectId;serviceId]". Project 2 has no services, so it
        // has a single entry.
        Assert.Equal([["Website [#1]"], ["Website", "Design [#1;10]"], ["Internal [#2]"]], await GetTagsAsync());

        (await Client.PostAsJsonAsync("/ui-api/plugins/freshbooks/settings", new { showClientName = true })).EnsureSuccessStatusCode();
        // With showClientName, combinations of a project that has a client gain the client's
        // organization as their first tag. "Internal" has no client_id, so it stays unchanged.
        Assert.Equal([["Acme", "Website [#1]"], ["Acme", "Website", "Design [#1;10]"], ["Internal [#2]"]], await GetTagsAsync());

        (await _stubClient.PutAsJsonAsync("/projects/business/77/project/1", new { project = new { title = "Site" } })).EnsureSuccessStatusCode();
        // The plug-in is loaded at runtime, so its assembly is found by name. Its updater type is
        // resolved from the plug-in's own service provider by reflection and called through
        // `dynamic`, because the test has no compile-time reference to it.
        var assembly = AppDomain.CurrentDomain.GetAssemblies().Single(a => a.GetName().Name == "CyveTor.Server.Plugins.FreshBooks");
        dynamic updater = Get<PluginManager>().GetServiceProvider(assembly)!.Resolve(assembly.GetType("CyveTor.Server.Plugins.FreshBooks.DataAccess.FreshBooksTagCombinationsUpdater")!);
        // Runs the last-hour refresh directly, so the title renamed in the stub shows without
        // waiting for a schedule.
        await updater.UpdateFreshBooksServicesForLastHourAsync(CancellationToken.None);
        Assert.Equal([["Acme", "Site [#1]"], ["Acme", "Site", "Design [#1;10]"], ["Internal [#2]"]], await GetTagsAsync());
    }

    // J61: time tagged with a service in an uploaded day is synced to the member's time entry, and
    // the sync report lists it with an item for the tag whose project is gone.
    [Fact]
    public async Task TaggedTimeIsSyncedToTimeEntriesAndReported()
    {
        await ConnectAsync();
        // Today's local date fills the upload's start and end times, so the uploaded activities
        // fall on the current day.
        var today = DateTime.Now.ToString("yyyy-MM-dd");
        (await _stubClient.DeleteAsync("/projects/business/77/project/2")).EnsureSuccessStatusCode();
        // The `$$` raw string leaves single braces literal and interpolates only {{today}}. Tag t1
        // (Design of project 1) covers 09:00–11:00 through list l1, and tag t2 (project 2) covers
        // 11:00–11:30 through list l2.
        await UploadTagDayAsync($$"""
            {"schemaName":"CyveTor/Tags","environment":{"environmentId":"laptop-1"},
             "groups":[{"id":"t1","displayName":"Design [#1;10]","displayKey":"Design [#1;10]"},{"id":"t2","displayName":"Internal [#2]","displayKey":"Internal [#2]"}],
             "groupLists":[{"id":"l1","groupIds":["t1"]},{"id":"l2","groupIds":["t2"]}],
             "activities":[{"displayName":"Design","groupListId":"l1","startTime":"{{today}}T09:00:00","endTime":"{{today}}T11:00:00"},
                           {"displayName":"Internal","groupListId":"l2","startTime":"{{today}}T11:00:00","endTime":"{{today}}T11:30:00"}]}
            """);

        // The sync endpoint answers with a JSON boolean, which must be true here even though one
        // tag fails.
        Assert.True(await (await Client.PostAsync("/ui-api/plugins/freshbooks/sync", null)).Content.ReadFromJsonAsync<bool>());
        // Exactly one entry exists: Design's 09:00–11:00 is 7200 seconds for identity 501 on
        // project 1 with service 10. The Internal half hour was not written because its project is
        // gone.
        var timeEntry = (await _stubClient.GetFromJsonAsync<JsonElement>("/timetracking/business/77/time_entries")).GetProperty("time_entries").EnumerateArray().Single();
        Assert.Equal((501, 1, 10, 7200, "CyveTor"), (timeEntry.GetProperty("identity_id").GetInt32(), timeEntry.GetProperty("project_id").GetInt32(),
            timeEntry.GetProperty("service_id").GetInt32(), timeEntry.GetProperty("duration").GetInt32(), timeEntry.GetProperty("note").GetString()));

        var report = (await Client.GetFromJsonAsync<JsonElement>("/ui-api/plugins/freshbooks/reports")).GetProperty("reports").EnumerateArray().Single();
        // Both uploaded tags are counted, and one of them has an error.
        Assert.Equal((2, 1), (report.GetProperty("numberOfTags").GetInt32(), report.GetProperty("numberOfErrors").GetInt32()));
        var items = (await Client.GetFromJsonAsync<JsonElement>($"/ui-api/plugins/freshbooks/reports/{report.GetProperty("id").GetInt32()}")).GetProperty("items");
        Assert.Equal("Website - Design[#1;10]", items[0].GetProperty("tag").GetString());
        // The same two hours appear in the report as 120 minutes.
        Assert.Equal(120, items[0].GetProperty("newDuration").GetProperty("minutes").GetInt32());
        // Tag labels are asserted exactly as the report renders them.
        Assert.Equal("Internal [#2][#2]", items[1].GetProperty("tag").GetString());
        Assert.Contains("Task not found in FreshBooks", items[1].GetProperty("syncErrorMessage").GetString());
    }

    /// <summary>
    /// Posts the day as raw UTF-8 JSON to the legacy timelines endpoint and fails the test on any
    /// non-success status.
    /// </summary>
    private async Task UploadTagDayAsync(string day)
        => (await Client.PostAsync("/api/legacyTimelines", new StringContent(day, System.Text.Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
}
