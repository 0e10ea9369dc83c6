using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Oblatix.CyveTor.Server.Hosting;
using Oblatix.CyveTor.Server.Security.SecurityTypes;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Startup;
using Oblatix.CyveTor.Shared.Ui;
using Oblatix.CyveTor.Shared.Users;

namespace CyveTor.Server.Tests;

/// <summary>
/// A running server for each test (SQLite, authentication type CyveTor, no licence: one seat) and
/// a client that keeps its sign-in cookie.
/// </summary>
public abstract class RunningServerTests : IAsyncLifetime
{
    protected const string Password = "Str0ng-pass";
    protected WebApplication App = null!;
    protected HttpClient Client = null!;

    protected T Get<T>() where T : notnull => App.Services.GetRequiredService<T>();

    public async Task InitializeAsync()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var settingsFile = Path.Combine(folder, "CyraRelSettings.json");
        var pluginsDir = Path.Combine(folder, "Plugins");
        InstallPlugins(pluginsDir);
        File.WriteAllText(settingsFile, DynamicSettings.Empty.Update("dataDir", folder).Update("database.provider", "SQLite")
            .Update("web.authentication.type", "CyveTor").Update("pluginsDir", pluginsDir).Serialize());
        var port = ServerStartTests.FreePort();
        App = ServerHost.Build(ServerStartupArguments.Parse(["--port", port.ToString()]),
            new GlobalAppSettings(new SettingsFileUpdater(settingsFile, true)), new FileLoggerWriter(folder));
        await App.StartAsync();
        // As a client waits for getState: the startup services have started before a test begins.
        while (Get<StartupServicesStateAccessor>().State == StartupServicesState.Starting)
            await Task.Delay(50);
        Client = new HttpClient { BaseAddress = new Uri($"http://localhost:{port}") };
    }

    public async Task DisposeAsync()
    {
        Client.Dispose();
        await App.StopAsync();
        await App.DisposeAsync();
    }

    /// <summary>The plug-ins the test's server finds installed; none by default.</summary>
    protected virtual void InstallPlugins(string pluginsDir)
    {
    }

    protected Task<HttpResponseMessage> SignInAsync(string username, string password)
        => Client.PostAsync("/ui-api/login", new FormUrlEncodedContent(new Dictionary<string, string> { ["username"] = username, ["password"] = password }));

    /// <summary>An administrator added as the setup wizard does it, then signed in.</summary>
    protected async Task SignInAsAdministratorAsync()
    {
        await Get<ISecurityService>().AddAdministratorAsync("admin@example.com", Password, false, false, CancellationToken.None);
        (await SignInAsync("admin@example.com", Password)).EnsureSuccessStatusCode();
    }

    protected Task<HttpResponseMessage> PostAsync(string url, string name, string value)
        => Client.PostAsync(url, new FormUrlEncodedContent(new Dictionary<string, string> { [name] = value }));

    /// <summary>A server user, activated as its activation does it.</summary>
    protected async Task<ServerUser> CreateActivatedUserAsync(string username)
    {
        var userService = Get<UserService>();
        await userService.CreateUserAsync(new CyveTorUser(username, lockSecret: "lock"), CancellationToken.None);
        return (await userService.UnlockUserAsync(new CyveTorUser(username, password: Password, token: "t", cookieSecret: "c", lockSecret: "lock"), CancellationToken.None))!;
    }

    /// <summary>An administrator (added as the wizard does it) and a user, both active within the one seat.</summary>
    protected async Task<(ServerUser Admin, ServerUser User)> CreateAdministratorAndUserAsync()
    {
        var users = Get<IUserDatabase>();
        await Get<ISecurityService>().AddAdministratorAsync("admin@example.com", Password, false, false, CancellationToken.None);
        var admin = (await users.GetAllUsersAsync(CancellationToken.None)).Single();
        await users.SaveAsync(admin.Archive(), CancellationToken.None);
        var user = await CreateActivatedUserAsync("user@example.com");
        await users.SaveAsync(admin, CancellationToken.None);
        return (admin, user);
    }

    /// <summary>The global settings changed and committed.</summary>
    protected async Task UpdateSettingsAsync(Action<IGlobalAppSettingsUpdater> change)
    {
        using var updater = await Get<GlobalAppSettings>().GetUpdaterForGlobalScopeAsync();
        change(updater);
        await updater.CommitAsync();
    }

    /// <summary>A UI request sent by name; its JSON answer, default when empty.</summary>
    protected async Task<JsonElement> SendAsync(string requestName, object request)
    {
        var response = (await Client.PostAsJsonAsync($"/ui-api/requests/{requestName}", request, UiRequestJsonOptions.Default)).EnsureSuccessStatusCode();
        var text = await response.Content.ReadAsStringAsync();
        return text.Length == 0 ? default : JsonDocument.Parse(text).RootElement;
    }

    /// <summary>A day of timeline data uploaded as a desktop client does it; its timeline key.</summary>
    protected async Task<string> UploadAsync(string day)
    {
        var response = (await Client.PostAsync("/api/legacyTimelines", new StringContent(day, System.Text.Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
        return (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("timelineKey").GetString()!;
    }
}
