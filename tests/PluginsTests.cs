using System.Net;
using System.Net.Http.Json;
using Microsoft.Extensions.FileProviders;
using Oblatix.CyveTor.Server.Notifications;
using Oblatix.CyveTor.Server.Plugins;
using Oblatix.CyveTor.Server.Plugins.TagSources;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;

namespace CyveTor.Server.Tests;

/// <summary>
/// Plug-in hosting on a running server with the four plug-ins and the test plug-in
/// (tests/TestPlugin) installed.
/// </summary>
public sealed class PluginsTests : RunningServerTests
{
    protected override void InstallPlugins(string pluginsDir) => Install(pluginsDir, true);

    /// <summary>The plug-ins built beside the tests, the test plug-in enabled or not.</summary>
    internal static void Install(string pluginsDir, bool testPluginEnabled)
    {
        var built = Path.Combine(AppContext.BaseDirectory, "Plugins");
        foreach (var file in Directory.GetFiles(built, "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(pluginsDir, Path.GetRelativePath(built, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target);
        }
        var spec = Path.Combine(pluginsDir, "testplugin", PluginManager.SpecFileName);
        File.WriteAllText(spec, File.ReadAllText(spec).Replace("true", testPluginEnabled ? "true" : "false"));
    }

    internal sealed record PluginView(string Id, PluginState State, bool Loaded);

    // J58: the installed plug-ins are listed and the enabled ones loaded: the test plug-in's
    // controller answers with its own connection URLs, its wwwroot is served under its id (unknown
    // paths give its index.html with the base rewritten), and its cards are served.
    [Fact]
    public async Task EnabledPluginsAreLoadedWithControllersFilesAndConnections()
    {
        await SignInAsAdministratorAsync();
        var plugins = await Client.GetFromJsonAsync<PluginView[]>("/ui-api/plugins");
        Assert.Equal(["activedirectory", "asana", "freshbooks", "jira", "scoro", "testplugin"], plugins!.Select(a => a.Id));
        Assert.All(plugins!, a => Assert.True(a.State == PluginState.Enabled && a.Loaded));

        Assert.Equal("/ui-api/plugins/testplugin/url", await Client.GetStringAsync("/ui-api/plugins/testplugin/url"));
        Assert.Contains("<base href=\"/testplugin/\">", await Client.GetStringAsync("/testplugin/"));
        Assert.Contains("<base href=\"/testplugin/\">", await Client.GetStringAsync("/testplugin/some/page"));
        Assert.Equal(HttpStatusCode.NotFound, (await Client.GetAsync("/jira/")).StatusCode);

        Assert.Contains("/ui-api/plugins/testplugin/disconnect", await Client.GetStringAsync("/ui-api/connections"));
        Assert.Contains("/private/administration/connections/testplugin/settings", await Client.GetStringAsync("/ui-api/connections/configuration"));
    }

    // An index.html without a base tag is served unchanged under a path base, its length the bytes
    // served.
    [Fact]
    public void IndexFileKeepsItsContentWithoutABaseTag()
    {
        const string served = "<html>Café</html>";
        var folder = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(folder, "index.html"), served);
        var index = new IndexFileInfo(new PhysicalFileProvider(folder).GetFileInfo("index.html"), "/app/p/");
        var bytes = new MemoryStream();
        index.CreateReadStream().CopyTo(bytes);
        Assert.Equal((served, bytes.Length), (System.Text.Encoding.UTF8.GetString(bytes.ToArray()), index.Length));
    }

    // J58: a plug-in's saved tag combinations are offered as external tags after its starting
    // tags, and a later save is seen at once.
    [Fact]
    public async Task PluginTagCombinationsAreOfferedAfterItsStartingTags()
    {
        await SignInAsAdministratorAsync();
        (await Client.PostAsJsonAsync("/ui-api/plugins/testplugin/tags", new[] { new[] { "A", "B" } })).EnsureSuccessStatusCode();
        Assert.Equal([["Test", "A", "B"]], await GetExternalTagsAsync());
        (await Client.PostAsJsonAsync("/ui-api/plugins/testplugin/tags", new[] { new[] { "C" }, new[] { "D" } })).EnsureSuccessStatusCode();
        Assert.Equal([["Test", "C"], ["Test", "D"]], await GetExternalTagsAsync());
    }

    private async Task<string[][]> GetExternalTagsAsync()
        => (await Get<TagSourceService>().GetTagCombinationsAsync(CancellationToken.None).ToArrayAsync()).Select(a => a.Tags).ToArray();

    // The plug-ins' settings groups: a group changed on an updater's snapshot is committed, and a
    // user's layer keeps only the values that differ from the global group.
    [Fact]
    public async Task PluginSettingsGroupChangesAreCommittedPerValue()
    {
        var settings = Get<GlobalAppSettings>();
        using (var updater = await settings.GetUpdaterForGlobalScopeAsync())
        {
            updater.Current.Plugins.Set("test", new TestGroup("secret", null));
            updater.Current.Plugins.Get<TestGroup>("test")!.User = "global";
            await updater.CommitAsync();
        }
        using (var updater = await settings.GetUpdaterAsync(SettingsScopes.User(7)))
        {
            updater.Current.Plugins.Get<TestGroup>("test")!.User = "seven";
            await updater.CommitAsync();
        }

        Assert.Equal(new TestGroup("secret", "global"), settings.GetSnapshot().Plugins.Get<TestGroup>("test"));
        Assert.Equal(new TestGroup("secret", "seven"), settings.GetSnapshot(SettingsScopes.User(7)).Plugins.Get<TestGroup>("test"));
        Assert.Null(settings.GetSnapshot(SettingsScopes.UserOnly(7)).Get<string>("plugins.test.Configuration"));
    }

    private sealed record TestGroup(string Configuration, string? User)
    {
        public string? User { get; set; } = User;
    }

    // A background task runs under its user's notification, marked read when it ends; a failed
    // one adds an error notification with the error text.
    [Fact]
    public async Task BackgroundTasksNotifyTheirUser()
    {
        var runner = Get<LongRunningTaskRunner>();
        runner.StartAndForget(5, "Test/ok", "test.running", "test.failed", null, _ => Task.CompletedTask);
        runner.StartAndForget(6, "Test/fail", "test.running", "test.failed", null, _ => throw new InvalidOperationException());

        var notifications = Get<NotificationService>();
        async Task<bool> MarkedReadAsync(int userId) => (await notifications.GetForUserAsync(userId, false, CancellationToken.None)).Any(a => a.IsRead);
        for (var i = 0; i < 250 && !(await MarkedReadAsync(5) && await MarkedReadAsync(6)); i++) await Task.Delay(20);
        Assert.Equal([("test.running", NotificationType.Info, true)], (await notifications.GetForUserAsync(5, false, CancellationToken.None)).Select(a => (a.MessageLocalizationKey, a.Type, a.IsRead)));
        Assert.Equal([("test.running", NotificationType.Info, true), ("test.failed", NotificationType.Error, false)],
            (await notifications.GetForUserAsync(6, false, CancellationToken.None)).Select(a => (a.MessageLocalizationKey, a.Type, a.IsRead)));
    }
}

/// <summary>
/// The test plug-in installed disabled.
/// </summary>
public sealed class DisabledPluginTests : RunningServerTests
{
    protected override void InstallPlugins(string pluginsDir) => PluginsTests.Install(pluginsDir, false);

    // J58: a disabled plug-in is listed but not loaded: no controller, no files, no cards.
    [Fact]
    public async Task DisabledPluginStaysUnloaded()
    {
        await SignInAsAdministratorAsync();
        var plugins = await Client.GetFromJsonAsync<PluginsTests.PluginView[]>("/ui-api/plugins");
        Assert.Equal(new PluginsTests.PluginView("testplugin", PluginState.Disabled, false), plugins!.Single(a => a.Id == "testplugin"));
        Assert.Equal(HttpStatusCode.NotFound, (await Client.GetAsync("/ui-api/plugins/testplugin/url")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await Client.GetAsync("/testplugin/")).StatusCode);
        Assert.DoesNotContain("testplugin", await Client.GetStringAsync("/ui-api/connections"));
    }
}
