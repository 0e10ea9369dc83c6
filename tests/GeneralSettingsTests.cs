using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Server.Hosting;
using Oblatix.CyveTor.Server.Security.SecurityTypes;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.Startup;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Users;

namespace CyveTor.Server.Tests;

/// <summary>
/// The web UI's general settings on a running server (SQLite, authentication type CyveTor).
/// </summary>
public sealed class GeneralSettingsTests : IAsyncLifetime
{
    private const string Password = "Str0ng-pass";
    private WebApplication _app = null!;
    private HttpClient _client = null!;

    private T Get<T>() where T : notnull => _app.Services.GetRequiredService<T>();

    public async Task InitializeAsync()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var settingsFile = Path.Combine(folder, "CyraRelSettings.json");
        File.WriteAllText(settingsFile, DynamicSettings.Empty.Update("dataDir", folder).Update("database.provider", "SQLite")
            .Update("web.authentication.type", "CyveTor").Serialize());
        var port = ServerStartTests.FreePort();
        _app = ServerHost.Build(ServerStartupArguments.Parse(["--port", port.ToString()]),
            new GlobalAppSettings(new SettingsFileUpdater(settingsFile, true)), new FileLoggerWriter(folder));
        await _app.StartAsync();
        _client = new HttpClient { BaseAddress = new Uri($"http://localhost:{port}") };
        await Get<ISecurityService>().AddAdministratorAsync("admin@example.com", Password, false, false, CancellationToken.None);
    }

    public async Task DisposeAsync()
    {
        _client.Dispose();
        await _app.StopAsync();
        await _app.DisposeAsync();
    }

    private Task SignInAsync()
        => _client.PostAsync("/ui-api/login", new FormUrlEncodedContent(new Dictionary<string, string> { ["username"] = "admin@example.com", ["password"] = Password }));

    private async Task<(JObject Settings, string ETag)> GetSettingsAsync()
    {
        var response = await _client.GetAsync("/ui-api/generalSettings");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return (JObject.Parse(await response.Content.ReadAsStringAsync()), response.Headers.ETag!.Tag);
    }

    // J32: signed-in only; the ETag gives 304 until a saved choice (theme, left menu, a timeline
    // with data) changes the settings; the choices go to the user's own scope.
    [Fact]
    public async Task SettingsCarryETagAndSavedChoices()
    {
        Assert.Equal(HttpStatusCode.Unauthorized, (await _client.GetAsync("/ui-api/generalSettings")).StatusCode);
        await SignInAsync();
        var (settings, eTag) = await GetSettingsAsync();
        Assert.Equal(JTokenType.Null, settings["darkTheme"]!.Type);
        Assert.False((bool)settings["isOwnTagsTimeline"]!);
        using (var request = new HttpRequestMessage(HttpMethod.Get, "/ui-api/generalSettings"))
        {
            request.Headers.TryAddWithoutValidation("If-None-Match", eTag);
            Assert.Equal(HttpStatusCode.NotModified, (await _client.SendAsync(request)).StatusCode);
        }

        Assert.Equal(HttpStatusCode.OK, (await _client.PostAsync("/ui-api/generalSettings/saveTheme?darkTheme=true", null)).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await _client.PostAsync("/ui-api/generalSettings/saveLeftMenuCollapsed?isLeftMenuCollapsed=true", null)).StatusCode);
        var admin = (await Get<IUserDatabase>().GetAllUsersAsync(CancellationToken.None)).Single();
        await Get<DocumentDatabase>().SaveAsync("Timelines", "t1", new Timeline("t1", admin.UserId), CancellationToken.None);
        await Get<DocumentDatabase>().SaveAsync("TimelineActivitySummaries", "t1", new TimelineActivitySummary("t1"), CancellationToken.None);

        var (saved, savedETag) = await GetSettingsAsync();
        Assert.NotEqual(eTag, savedETag);
        Assert.True((bool)saved["darkTheme"]!);
        Assert.True((bool)saved["isLeftMenuCollapsed"]!);
        Assert.True((bool)saved["isOwnTagsTimeline"]!);
        Assert.True((bool)saved["isAnyDataToShow"]!);
        Assert.Null(Get<GlobalAppSettings>().GetSnapshotForGlobalScope().Get<string>("display.theme"));
    }

    // J32: the time-zone list starts with the system default, then the machine's IANA zones.
    [Fact]
    public async Task TimeZonesStartWithTheSystemDefault()
    {
        await SignInAsync();
        var zones = JArray.Parse(await _client.GetStringAsync("/ui-api/generalSettings/timeZones"));
        Assert.Equal(JTokenType.Null, zones[0]["ianaId"]!.Type);
        Assert.Equal("System default", (string?)zones[0]["displayName"]);
        Assert.Contains(zones, a => (string?)a["ianaId"] == "Europe/Tallinn");
    }
}
