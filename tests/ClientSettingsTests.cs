using System.Net;
using System.Text;
using Oblatix.CyveTor.Server.ClientSettings;
using Oblatix.CyveTor.Server.Hosting;
using Oblatix.CyveTor.Shared.AppSettings;

namespace CyveTor.Server.Tests;

/// <summary>
/// The desktop clients' merged client settings and their ETag on a running server.
/// </summary>
public sealed class ClientSettingsTests : RunningServerTests
{
    private const string EtagHeader = "CyveTor-Env-ClientSettings-ETag";

    /// <summary>A user signed in once the startup services (the default settings) have run.</summary>
    private async Task<int> SignInUserAsync()
    {
        Assert.Equal(StartupServicesState.Started, Get<StartupServicesStateAccessor>().State);
        var user = await CreateActivatedUserAsync("user@example.com");
        (await SignInAsync("user@example.com", Password)).EnsureSuccessStatusCode();
        return user.UserId;
    }

    private Task<HttpResponseMessage> GetSettingsAsync(string? etag = null)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, "/api/clientSettings");
        if (etag != null) request.Headers.TryAddWithoutValidation("If-None-Match", etag);
        return Client.SendAsync(request);
    }

    // J34: a client asking for v3 gets the ETag of its user's settings; these are the defaults
    // stored at start (global "forbid" merged with the everyone profile), 304 while unchanged.
    [Fact]
    public async Task SignedInClientGetsTheETagOfItsDefaultSettings()
    {
        Assert.Equal(HttpStatusCode.Unauthorized, (await GetSettingsAsync()).StatusCode);
        await SignInUserAsync();

        var request = new HttpRequestMessage(HttpMethod.Get, "/api/clientSettings");
        request.Headers.TryAddWithoutValidation("Accept", "application/vnd.cyvetor.v3+json");
        var etag = (await Client.SendAsync(request)).Headers.GetValues(EtagHeader).Single();
        var response = await GetSettingsAsync();
        Assert.False(response.Headers.Contains(EtagHeader));
        Assert.Equal(etag, response.Headers.ETag!.Tag);
        var content = await response.Content.ReadAsStringAsync();
        Assert.Contains("\"CyveTor/Tags\"", content);
        Assert.Contains("\"forbid\"", content);
        Assert.Contains("\"blurScreenshots\": false", content);
        Assert.Equal(HttpStatusCode.NotModified, (await GetSettingsAsync(etag)).StatusCode);
    }

    // J34: a profile for the user replaces the everyone profile for it, with a new ETag; the day
    // view reads from it whether the user may delete tracked data. The server's "screenshots.blur"
    // forces blurred screenshots on every profile.
    [Fact]
    public async Task ProfileForTheUserChangesItsSettingsAndETag()
    {
        var userId = await SignInUserAsync();
        var etag = (await GetSettingsAsync()).Headers.ETag!.Tag;

        await UpdateSettingsAsync(updater =>
        {
            var settings = updater.GetClientSettings();
            var own = new ClientSettingsProfile("p", "Own", [userId], """{"tracking":{"allowDeleteTrackedDataAndScreenshots":false}}""", true);
            updater.SetClientSettings(settings with { Profiles = [.. settings.Profiles, own] });
            updater.Update("screenshots.blur", true);
        });

        var response = await GetSettingsAsync(etag);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.NotEqual(etag, response.Headers.ETag!.Tag);
        var content = await response.Content.ReadAsStringAsync();
        Assert.Contains("\"allowDeleteTrackedDataAndScreenshots\": false", content);
        Assert.Contains("\"forbid\"", content);
        Assert.DoesNotContain("CyveTor/Tags", content);
        Assert.Contains("\"blurScreenshots\": true", content);
        var uiResponse = await Client.PostAsync("/ui-api/requests/GetUserClientSettingsRequest", new StringContent("{}", Encoding.UTF8, "application/json"));
        Assert.Contains("\"allowDeleteTrackedDataAndScreenshots\": false", await uiResponse.Content.ReadAsStringAsync());
    }
}
