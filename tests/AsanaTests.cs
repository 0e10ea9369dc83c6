using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using CyveTor.Stubs.Asana;
using Microsoft.AspNetCore.Builder;
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Server.Notifications;
using Oblatix.CyveTor.Server.Plugins.TagSources;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Users;

namespace CyveTor.Server.Tests;

/// <summary>
/// The Asana plug-in (J60) on a running server with the plug-ins installed, against the Asana
/// stand-in (stubs/Asana) started on a free port, "asana.baseUrl" pointing at it.
/// </summary>
public sealed class AsanaTests : RunningServerTests, IAsyncLifetime
{
    private const string Api = "/ui-api/plugins/asana/";
    private static readonly AsanaUser Bob = new("1101", "Bob", "bob@example.com");
    private WebApplication? _stub;
    private string _stubUrl = null!;

    protected override void InstallPlugins(string pluginsDir) => PluginsTests.Install(pluginsDir, true);

    public new async Task DisposeAsync()
    {
        await base.DisposeAsync();
        if (_stub is not null) await _stub.DisposeAsync();
    }

    private record ActionView(string? Url, string? Warning, JsonElement? ErrorMessages);

    private async Task StartStubAsync()
    {
        var today = DateTime.UtcNow;
        var dataFile = Path.GetTempFileName();
        File.WriteAllText(dataFile, JsonSerializer.Serialize(new AsanaData("app-1", "secret-1",
            [new("1100", "Ann", "admin@example.com"), Bob],
            [
                new("2100", "Example Ltd", [
                    new("3100", "Website", [
                        new("4100", "New home page", Bob.Gid, null),
                        new("4101", "Contact form", null, null),
                        new("4102", "Old banner", "1100", today.AddDays(-3)),
                        new("4103", "Older banner", null, today.AddDays(-40))
                    ]),
                    new("3101", "Mobile app", [new("4200", "Sign-in screen", "1100", null)])
                ]),
                new("2101", "Private", [new("3200", "Garden", [new("4300", "Plant trees", null, null)])])
            ], 2), JsonSerializerOptions.Web));
        var port = ServerStartTests.FreePort();
        _stubUrl = $"http://localhost:{port}";
        _stub = AsanaStub.Build(["--urls", _stubUrl, dataFile]);
        await _stub.StartAsync();
        await UpdateSettingsAsync(a => a.Update("asana.baseUrl", _stubUrl));
    }

    private async Task<ActionView> PostAsync(string action, object body)
    {
        var response = await Client.PostAsJsonAsync(Api + action, body);
        response.EnsureSuccessStatusCode();
        return (await response.Content.ReadFromJsonAsync<ActionView>())!;
    }

    /// <summary>Saves the settings and waits for the tasks' background load to end.</summary>
    private async Task<ActionView> SaveSettingsAsync(bool showClosed, string startingTags)
    {
        var notifications = Get<NotificationService>();
        async Task<int> LoadsEndedAsync() => (await notifications.GetForUserAsync(1, false, CancellationToken.None)).Count(a => a.MessageLocalizationKey == "asana.gettingTasks" && a.IsRead);
        var ended = await LoadsEndedAsync();
        var saved = await PostAsync("settings", new { selectedWorkspace = "2100", showClosed, closedWithinDays = 10, assigned = false, startingTags });
        for (var i = 0; i < 250 && await LoadsEndedAsync() == ended; i++) await Task.Delay(20);
        return saved;
    }

    /// <summary>The administrator configures the app, connects through OAuth and saves settings.</summary>
    private async Task<HttpResponseMessage> ConnectAdministratorAsync()
    {
        await StartStubAsync();
        await SignInAsAdministratorAsync();
        Assert.Equal(Api + "adminConnect", (await PostAsync("configure", new { clientId = "app-1", clientSecret = "secret-1" })).Url);
        var connected = await Client.GetAsync(Api + "adminConnect");
        await SaveSettingsAsync(true, "Asana");
        return connected;
    }

    private async Task<ServerUser> ConnectBobAsync()
    {
        var users = Get<IUserDatabase>();
        var admin = (await users.GetAllUsersAsync(CancellationToken.None)).Single();
        await users.SaveAsync(admin.Archive(), CancellationToken.None);
        var bob = await CreateActivatedUserAsync(Bob.Email);
        await users.SaveAsync(admin, CancellationToken.None);
        await SignInAsync(Bob.Email, Password);
        Assert.Contains(Api + "oauth", await Client.GetStringAsync("/ui-api/connections"));
        await Client.GetAsync($"{_stubUrl}/-/login?email={Bob.Email}");
        Assert.Equal("/private/connections", (await Client.GetAsync(Api + "oauth")).RequestMessage!.RequestUri!.AbsolutePath);
        return bob;
    }

    private async Task<string[][]> GetOfferedTagsAsync()
        => (await Get<TagSourceService>().GetTagCombinationsAsync(CancellationToken.None).ToArrayAsync()).Select(a => a.Tags).ToArray();

    /// <summary>A value of the plug-in's settings group (the plug-in's types are its own, loaded by the server).</summary>
    private string? AsanaValue(string key, int? userId = null)
        => Get<GlobalAppSettings>().GetSnapshot(userId is { } id ? SettingsScopes.User(id) : SettingsScopes.Global).Get<string>("plugins.asana." + key);

    private string Secret(string key) => Get<IPluginSecretProtector>().Decrypt(AsanaValue(key)!);

    // J60: the administrator configures the app, connects an Asana account through OAuth (then on
    // to the settings form, listing the account's workspaces) and saves the settings.
    [Fact]
    public async Task AdministratorConfiguresConnectsAndSavesSettings()
    {
        var connected = await ConnectAdministratorAsync();
        Assert.Equal("/private/administration/connections/asana/settings", connected.RequestMessage!.RequestUri!.AbsolutePath);
        Assert.Contains("\"Username\":\"admin@example.com\"", Secret("AuthenticatedAdminUser"));

        var form = await Client.GetFromJsonAsync<JsonElement>(Api + "settings");
        var workspaces = form.GetProperty("fields").EnumerateArray().Single(a => a.GetProperty("id").GetString() == "selectedWorkspace");
        Assert.Equal(["Example Ltd", "Private"], workspaces.GetProperty("options").EnumerateArray().Select(a => a.GetProperty("label").GetString()));
        Assert.Equal(("2100", "True", "10", "False"), (AsanaValue("Settings.SelectedWorkspaceId"), AsanaValue("Settings.ShowClosed"),
            AsanaValue("Settings.ClosedWithinDays"), AsanaValue("Settings.AssignedOnly")));
        Assert.Equal(["Asana"], Get<GlobalAppSettings>().GetSnapshotForGlobalScope().Get<string[]>("plugins.asana.Settings.StartingTags"));
        Assert.Contains(Api + "remove", await Client.GetStringAsync("/ui-api/connections/configuration"));
    }

    // J60: the selected workspace's open tasks, and those closed within the days set, are offered
    // as tags after the starting tags, read page by page; without closed ones only the open ones.
    [Fact]
    public async Task WorkspaceTasksAreOfferedAsTags()
    {
        await ConnectAdministratorAsync();
        Assert.Equal([["Asana", "Website", "New home page"], ["Asana", "Website", "Contact form"], ["Asana", "Website", "Old banner"],
            ["Asana", "Mobile app", "Sign-in screen"]], await GetOfferedTagsAsync());

        await SaveSettingsAsync(false, "Work, Asana");
        Assert.Equal([["Work", "Asana", "Website", "New home page"], ["Work", "Asana", "Website", "Contact form"],
            ["Work", "Asana", "Mobile app", "Sign-in screen"]], await GetOfferedTagsAsync());
    }

    // J60: a user connects their own Asana account through OAuth (again: still theirs, no conflict)
    // and disconnects it; the administrator's account stays.
    [Fact]
    public async Task UserConnectsAndDisconnects()
    {
        await ConnectAdministratorAsync();
        var bob = await ConnectBobAsync();
        Assert.Equal((Bob.Gid, Bob.Email), (AsanaValue("AsanaUser.Id", bob.UserId), AsanaValue("AsanaUser.Email", bob.UserId)));
        Assert.Equal("/private/connections", (await Client.GetAsync(Api + "oauth")).RequestMessage!.RequestUri!.AbsolutePath);
        Assert.Contains(Api + "disconnect", await Client.GetStringAsync("/ui-api/connections"));

        (await Client.PostAsync(Api + "disconnect", null)).EnsureSuccessStatusCode();
        Assert.Null(AsanaValue("AsanaUser.Id", bob.UserId));
        Assert.NotNull(AsanaValue("AuthenticatedAdminUser"));
        Assert.Contains(Api + "oauth", await Client.GetStringAsync("/ui-api/connections"));
    }

    // J60: remove drops the configuration, the administrator's and users' accounts and the tags.
    [Fact]
    public async Task RemoveClearsConfigurationUsersAndTags()
    {
        await ConnectAdministratorAsync();
        var bob = await ConnectBobAsync();
        await SignInAsync("admin@example.com", Password);
        Assert.Equal(HttpStatusCode.OK, (await Client.PostAsync(Api + "remove", null)).StatusCode);

        Assert.Null(Get<GlobalAppSettings>().GetSnapshotForGlobalScope().Get<object>("plugins.asana"));
        Assert.Null(AsanaValue("AsanaUser.Id", bob.UserId));
        Assert.Empty(await GetOfferedTagsAsync());
        Assert.DoesNotContain(Api + "remove", await Client.GetStringAsync("/ui-api/connections/configuration"));
    }

    // A changed app is saved only after the warning, and then drops users' accounts; the form's app
    // is tested through OAuth unsaved (back to the form; a wrong secret fails, the saved account
    // stays); settings need a starting tag; a user may not configure, and an unknown sign-in state
    // is refused.
    [Fact]
    public async Task ConfigurationChangesSettingsAndSignInsAreChecked()
    {
        await ConnectAdministratorAsync();
        var bob = await ConnectBobAsync();
        Assert.Equal(HttpStatusCode.Forbidden, (await Client.PostAsJsonAsync(Api + "configure", new { clientId = "x", clientSecret = "y" })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await Client.GetAsync(Api + "redirect?code=c&state=unknown")).StatusCode);
        await SignInAsync("admin@example.com", Password);

        var tested = await Client.GetAsync((await PostAsync("testconnection", new { clientId = "app-1", clientSecret = "secret-1" })).Url);
        Assert.Equal("/private/administration/connections/asana/configure", tested.RequestMessage!.RequestUri!.AbsolutePath);
        Assert.False((await Client.GetAsync((await PostAsync("testconnection", new { clientId = "app-1", clientSecret = "secret-2" })).Url)).IsSuccessStatusCode);
        Assert.Contains("\"Username\":\"admin@example.com\"", Secret("AuthenticatedAdminUser"));

        var changed = await PostAsync("configure", new { clientId = "app-1", clientSecret = "secret-2" });
        Assert.Equal((Api + "edit", "Client ID and/or Client secret changed. All user data will be deleted. Are you sure?"), (changed.Url, changed.Warning));
        Assert.Contains("secret-1", Secret("Configuration"));
        Assert.Equal(Api + "adminConnect", (await PostAsync("edit", new { clientId = "app-1", clientSecret = "secret-2" })).Url);
        Assert.Contains("secret-2", Secret("Configuration"));
        Assert.Null(AsanaValue("AsanaUser.Id", bob.UserId));

        var refused = await PostAsync("settings", new { selectedWorkspace = "2100", assigned = false, startingTags = " " });
        Assert.Equal("startingTags", refused.ErrorMessages!.Value[0].GetProperty("fieldId").GetString());
    }
}
