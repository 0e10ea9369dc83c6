/*
 * Tests the general settings endpoint on a running server. The test checks that it needs a
 * signed-in user and that it supports ETag revalidation. It also checks that saved theme and menu
 * choices and the presence of a timeline owned by the user are reflected in the settings. Saved
 * choices must stay out of the global scope. The time-zone list endpoint is checked as well.
 */
using System.Net;
using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Users;

namespace CyveTor.Server.Tests;

/// <summary>
/// The web UI's general settings on a running server (SQLite, authentication type CyveTor).
/// </summary>
public sealed class GeneralSettingsTests : RunningServerTests
{
    /// <summary>
    /// Returns the parsed settings together with the ETag's tag string, quotes included, so it can
    /// be sent back unchanged in If-None-Match.
    /// </summary>
    private async Task<(JObject Settings, string ETag)> GetSettingsAsync()
    {
        var response = await Client.GetAsync("/ui-api/generalSettings");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return (JObject.Parse(await response.Content.ReadAsStringAsync()), response.Headers.ETag!.Tag);
    }

    // J32: signed-in only; the ETag gives 304 until a saved choice (theme, left menu, a timeline
    // with data) changes the settings; the choices go to the user's own scope. The time-zone list
    // starts with the system default, then the machine's IANA zones.
    [Fact]
    public async Task SettingsCarryETagAndSavedChoices()
    {
        // Without a session the endpoint answers 401, not settings.
        Assert.Equal(HttpStatusCode.Unauthorized, (await Client.GetAsync("/ui-api/generalSettings")).StatusCode);
        await SignInAsAdministratorAsync();
        var (settings, eTag) = await GetSettingsAsync();
        // No theme has been chosen yet, so darkTheme is JSON null rather than false.
        Assert.Equal(JTokenType.Null, settings["darkTheme"]!.Type);
        Assert.False((bool)settings["isOwnTagsTimeline"]!);
        using (var request = new HttpRequestMessage(HttpMethod.Get, "/ui-api/generalSettings"))
        {
            // TryAddWithoutValidation sends the tag exactly as the server produced it. An
            // unchanged ETag must then yield 304.
            request.Headers.TryAddWithoutValidation("If-None-Match", eTag);
            Assert.Equal(HttpStatusCode.NotModified, (await Client.SendAsync(request)).StatusCode);
        }

        Assert.Equal(HttpStatusCode.OK, (await Client.PostAsync("/ui-api/generalSettings/saveTheme?darkTheme=true", null)).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await Client.PostAsync("/ui-api/generalSettings/saveLeftMenuCollapsed?isLeftMenuCollapsed=true", null)).StatusCode);
        // Single holds because the administrator is the only user at this point.
        var admin = (await Get<IUserDatabase>().GetAllUsersAsync(CancellationToken.None)).Single();
        // A timeline owned by the administrator, saved along with its activity summary. These two
        // records are what flip isOwnTagsTimeline and isAnyDataToShow to true below.
        await Get<DocumentDatabase>().SaveAsync("Timelines", "t1", new Timeline("t1", admin.UserId), CancellationToken.None);
        await Get<DocumentDatabase>().SaveAsync("TimelineActivitySummaries", "t1", new TimelineActivitySummary("t1"), CancellationToken.None);

        var (saved, savedETag) = await GetSettingsAsync();
        // Saving the choices and adding data must produce a new ETag, so a client holding the old
        // one gets fresh settings.
        Assert.NotEqual(eTag, savedETag);
        Assert.True((bool)saved["darkTheme"]!);
        Assert.True((bool)saved["isLeftMenuCollapsed"]!);
        Assert.True((bool)saved["isOwnTagsTimeline"]!);
        Assert.True((bool)saved["isAnyDataToShow"]!);
        // The theme was saved only in the user's scope, so the global snapshot still has no
        // display.theme.
        Assert.Null(Get<GlobalAppSettings>().GetSnapshotForGlobalScope().Get<string>("display.theme"));

        var zones = JArray.Parse(await Client.GetStringAsync("/ui-api/generalSettings/timeZones"));
        // The first entry stands for the system default and has a null ianaId; machine zones
        // follow it.
        Assert.Equal(JTokenType.Null, zones[0]["ianaId"]!.Type);
        Assert.Equal("System default", (string?)zones[0]["displayName"]);
        // Depends on the test machine's time-zone data including this IANA id.
        Assert.Contains(zones, a => (string?)a["ianaId"] == "Europe/Tallinn");
    }
}
