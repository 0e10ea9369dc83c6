using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using CyveTor.Stubs.Categorisation;
using Oblatix.CyveTor.Server.ProductivityAndCategories;
using Oblatix.CyveTor.Server.ProductivityAndCategories.AutomaticCategoryAssignment;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Databases.Sql;
using Oblatix.CyveTor.Shared.StartupServices;
using Oblatix.CyveTor.Shared.Users;

namespace CyveTor.Server.Tests;

/// <summary>
/// Automatic category assignment on a running server with the categorisation stand-in, and its
/// running state sent to the signed-in clients.
/// </summary>
public sealed class CategoriesTests : RunningServerTests
{
    private const string Applications = """
        {"schemaName":"CyveTor/Applications","environment":{"environmentId":"laptop-1","deviceSystemName":"LAPTOP-1"},
         "groups":[{"id":"g1","displayName":"Editor","displayKey":"editor.exe"},{"id":"g2","displayName":"Game","displayKey":"game.exe"}],
         "activities":[{"displayName":"report.docx","groupId":"g1","startTime":"2024-05-06T09:00:00","endTime":"2024-05-06T10:30:00"},
                       {"displayName":"Level 1","groupId":"g2","startTime":"2024-05-06T10:30:00","endTime":"2024-05-06T11:00:00"}]}
        """;

    private const string WebSites = """
        {"schemaName":"CyveTor/Documents","environment":{"environmentId":"laptop-1","deviceSystemName":"LAPTOP-1"},
         "groups":[{"id":"d1","displayName":"Today's news","displayKey":"https://news.example.com/today"}],
         "activities":[{"displayName":"Today's news","groupId":"d1","startTime":"2024-05-06T11:00:00","endTime":"2024-05-06T11:15:00"}]}
        """;

    private async Task<WebApplication> StartStandInAsync(params (string Key, object Value)[] settings)
    {
        var tableFile = Path.GetTempFileName();
        File.WriteAllText(tableFile, """{"categories":{"editor.exe":"Office","code.exe":"Software development","example.com":"News"}}""");
        var port = ServerStartTests.FreePort();
        var standIn = CategorisationStub.Build(["--urls", $"http://localhost:{port}", tableFile]);
        await standIn.StartAsync();
        await UpdateSettingsAsync(a =>
        {
            a.Update("automaticCategoryAssignment.serviceUrl", $"http://localhost:{port}");
            foreach (var (key, value) in settings)
                a.Update(key, value);
        });
        return standIn;
    }

    /// <summary>
    /// Uploads the day, runs the assignment at once (in the tenant's context with multitenancy)
    /// and returns the running states seen and the client events the signed-in user got.
    /// </summary>
    private async Task<(List<bool> States, string[] Events)> RunAssignmentAsync(bool asTenant)
    {
        foreach (var day in new[] { Applications, WebSites })
            (await Client.PostAsync("/api/legacyTimelines", new StringContent(day, System.Text.Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
        var states = new List<bool>();
        var stopped = new TaskCompletionSource();
        using var subscription = Get<IObservable<AutomaticCategoriesUpdateRunningChanged>>().Subscribe(a =>
        {
            states.Add(a.IsRunning);
            if (!a.IsRunning) stopped.TrySetResult();
        });
        using var eventStream = await Client.GetAsync("/ui-api/clientEvents", HttpCompletionOption.ResponseHeadersRead);
        using var events = new StreamReader(await eventStream.Content.ReadAsStreamAsync());

        var admin = (await Get<IUserDatabase>().GetAllUsersAsync(CancellationToken.None)).Single();
        using (asTenant ? Get<IUserContextScopeFactory>().Create(await Get<UserContextFactory>().CreateAsync(admin, CancellationToken.None)) : null)
            Get<CategoriesAutomaticAssignmentScheduler>().Schedule(TimeSpan.Zero);
        var received = new[] { await events.ReadLineAsync() ?? "", await events.ReadLineAsync() ?? "", await events.ReadLineAsync() ?? "" };
        // The clients may be told of the run's end before this subscription, the second one, hears of it.
        await stopped.Task;
        Assert.False(Get<AutomaticCategoriesUpdateRunningProvider>().IsAutomaticCategoriesUpdateRunning);
        return (states, received);
    }

    private async Task<string[]> CategoriesTimelineActivitiesAsync(string filter)
    {
        var response = await Client.PostAsJsonAsync("/ui-api/requests/FilterTimelineActivitiesRequest", new { timelineKey = "CyveTor/Categories/1", date = "2024-05-06", filter });
        return (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("activityIds").EnumerateArray().Select(a => a.GetString()!).ToArray();
    }

    private async Task<string[]> TimelineTypesAsync()
        => (await Client.GetFromJsonAsync<JsonElement>("/ui-api/userAndEnvironments")).EnumerateArray()
            .SelectMany(a => a.GetProperty("environments").EnumerateArray()).SelectMany(a => a.GetProperty("timelines").EnumerateArray()).Select(a => a.GetProperty("timelineKey").GetString()!).ToArray();

    // J56: with multitenancy the tenant's key comes from the settings; a run of the host's scheduler
    // asks the stand-in for the tenant's applications and web sites, the categories it knows show
    // in the user's categories timeline, and the running state goes on and off, sent to the user.
    [Fact]
    public async Task ScheduledRunAssignsCategoriesThatShowForTheApplications()
    {
        Assert.Contains(Get<IEnumerable<IStartupService>>(), a => a is AutomaticCategoriesStartupService);
        await using var standIn = await StartStandInAsync(("multitenancy.enabled", true), ("automaticCategoryAssignment.apiKey", "key-1"));
        await SignInAsAdministratorAsync();
        Assert.DoesNotContain("CyveTor/Categories/1", await TimelineTypesAsync());

        var (states, events) = await RunAssignmentAsync(asTenant: true);

        Assert.Equal([true, false], states);
        Assert.Equal(["data: AutomaticCategoriesUpdateRunningChanged", "", "data: AutomaticCategoriesUpdateRunningChanged"], events);
        Assert.Contains("CyveTor/Categories/1", await TimelineTypesAsync());
        Assert.Single(await CategoriesTimelineActivitiesAsync("Office"));
        Assert.Single(await CategoriesTimelineActivitiesAsync("News"));
        Assert.Equal(2, (await CategoriesTimelineActivitiesAsync("")).Length);
    }

    // J56: two tenants' runs at the same moment keep each other's categories: each name once, and
    // the administrator's applications and web sites under their own.
    [Fact]
    public async Task RunsOfTwoTenantsAtOnceKeepEachOthersCategories()
    {
        var (admin, user) = await CreateAdministratorAndUserAsync();
        await using var standIn = await StartStandInAsync(("multitenancy.enabled", true), ("automaticCategoryAssignment.apiKey", "key-1"));
        await SignInAsync("user@example.com", Password);
        await UploadAsync(Applications.Replace("game.exe", "code.exe"));
        await SignInAsync("admin@example.com", Password);
        foreach (var day in new[] { Applications, WebSites })
            await UploadAsync(day);

        Task runs;
        // The core database (the first registered) takes no writes for a second, so that both runs
        // read the categories before either saves.
        await using (var connection = await Get<IEnumerable<SqlDatabase>>().First().OpenConnectionAsync())
        await using (await connection.BeginTransactionAsync())
        {
            runs = Task.WhenAll(new[] { admin, user }.Select(async tenant =>
            {
                using (Get<IUserContextScopeFactory>().Create(await Get<UserContextFactory>().CreateAsync(tenant, CancellationToken.None)))
                    await Get<CategoriesAutomaticAssignmentService>().StartAutomaticCategoriesAssignmentAsync(CancellationToken.None);
            }));
            await Task.Delay(TimeSpan.FromSeconds(1));
        }
        await runs;

        Assert.Equal(["News", "Office", "Software development"], (await Get<CategoryDatabase>().GetAllAsync(CancellationToken.None)).Select(a => a.Name).Order());
        Assert.Single(await CategoriesTimelineActivitiesAsync("News"));
        Assert.Single(await CategoriesTimelineActivitiesAsync("Office"));
    }

    // J56: a server of its own has no categorisation key, so a run assigns nothing, but its
    // running state is still sent.
    [Fact]
    public async Task WithoutAnApiKeyNothingIsAssigned()
    {
        await using var standIn = await StartStandInAsync();
        await SignInAsAdministratorAsync();

        var (states, events) = await RunAssignmentAsync(asTenant: false);

        Assert.Equal([true, false], states);
        Assert.Equal("data: AutomaticCategoriesUpdateRunningChanged", events[2]);
        Assert.DoesNotContain("CyveTor/Categories/1", await TimelineTypesAsync());
        Assert.Empty(await CategoriesTimelineActivitiesAsync(""));
    }
}
