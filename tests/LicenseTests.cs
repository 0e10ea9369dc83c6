using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Server.Hosting;
using Oblatix.CyveTor.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat.ApiKeyProvider;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Startup;
using Oblatix.CyveTor.Shared.Users;

namespace CyveTor.Server.Tests;

/// <summary>
/// The licence and data protection on a running server (SQLite, authentication type CyveTor): the
/// hidden licence code throws, so no key is valid and the server runs unlicensed.
/// </summary>
public sealed class LicenseTests : RunningServerTests
{
    private Task<HttpResponseMessage> PostJsonAsync(string url, object body)
        => Client.PostAsync(url, new StringContent(JObject.FromObject(body).ToString(), Encoding.UTF8, "application/json"));

    private static string? GetGlobalClientLicense(IGlobalAppSettingsSnapshot snapshot)
        => snapshot.GetClientSettings().DeserializeGlobal().Licensing?.License;

    // J15: no licence is stored, so none is shown (204); signed-in only.
    [Fact]
    public async Task NoLicenceIsShown()
    {
        Assert.Equal(HttpStatusCode.Unauthorized, (await Client.GetAsync("/ui-api/license")).StatusCode);
        await SignInAsAdministratorAsync();
        Assert.Equal(HttpStatusCode.NoContent, (await Client.GetAsync("/ui-api/license")).StatusCode);
    }

    // J16: any name and key, trimmed or empty, is invalid.
    [Theory]
    [InlineData("Company", "ABCD-EFGH-JKLM-NPQR")]
    [InlineData(" Company ", "")]
    public async Task AnyKeyIsInvalid(string name, string key)
    {
        await SignInAsAdministratorAsync();
        var result = JObject.Parse(await Client.GetStringAsync($"/ui-api/license/check?licenseName={Uri.EscapeDataString(name)}&licenseKey={Uri.EscapeDataString(key)}"));
        Assert.Equal("Invalid", (string?)result["errorMessage"]);
        Assert.Equal(JTokenType.Null, result["quantity"]!.Type);
    }

    // J17: trial is stored and shown; a key is refused (400) and the trial stays; another type
    // writes nothing.
    [Fact]
    public async Task TrialIsStoredAndAKeyIsRefused()
    {
        await SignInAsAdministratorAsync();
        Assert.Equal(HttpStatusCode.OK, (await PostJsonAsync("/ui-api/license", new { licenseType = "trial" })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await PostJsonAsync("/ui-api/license", new { licenseType = "license", licenseName = "Company", licenseKey = "ABCD" })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await PostJsonAsync("/ui-api/license", new { licenseType = "other" })).StatusCode);

        var license = JObject.Parse(await Client.GetStringAsync("/ui-api/license"));
        Assert.Equal("trial", (string?)license["licenseType"]);
        Assert.Equal(JTokenType.Null, license["licenseName"]!.Type);
    }

    // J18: whatever the client settings' licence holds (no key, a key pair that does not decrypt,
    // a word) and with trial chosen, the server has one seat: the second user is saved archived.
    [Theory]
    [InlineData("none")]
    [InlineData("part1\tpart2")]
    [InlineData("trial")]
    public async Task TheSeatLimitArchivesTheSecondUser(string license)
    {
        await UpdateSettingsAsync(updater =>
        {
            var clientSettings = updater.GetClientSettings();
            updater.SetClientSettings(clientSettings with { Global = new DynamicSettings(clientSettings.Global).Update("Licensing", new { License = license }).Serialize() });
        });
        await SignInAsAdministratorAsync();
        Assert.Equal(HttpStatusCode.OK, (await PostJsonAsync("/ui-api/license", new { licenseType = "trial" })).StatusCode);

        var user = await CreateActivatedUserAsync("user@example.com");
        Assert.Equal(UserActiveStatus.Archived, user.ActiveStatus);
        Assert.False(await Get<UserService>().IsUserCountBelowLicenseLimitAsync());
    }

    // J19: an added key in the client settings' licence data is refused (400) and nothing is
    // stored; the choice of no key is stored unchecked.
    [Fact]
    public async Task AClientSettingsKeyIsRefused()
    {
        await SignInAsAdministratorAsync();
        var refused = await PostJsonAsync("/ui-api/license/clientSettings", new { action = "Add", license = "part1\tpart2" });
        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        Assert.Contains("Not valid license key.", await refused.Content.ReadAsStringAsync());
        Assert.Null(GetGlobalClientLicense(Get<GlobalAppSettings>().GetSnapshotForGlobalScope()));

        Assert.Equal(HttpStatusCode.OK, (await PostJsonAsync("/ui-api/license/clientSettings", new { action = "None" })).StatusCode);
        Assert.Equal("none", GetGlobalClientLicense(Get<GlobalAppSettings>().GetSnapshotForGlobalScope()));
    }

    // J20: the data-protection keys are kept encrypted in the data folder, so the sign-in cookie
    // still works after a restart.
    [Fact]
    public async Task SignInSurvivesARestart()
    {
        await SignInAsAdministratorAsync();
        var dataDir = Get<GlobalAppSettings>().GetSnapshot().DataDir();
        var keyFile = Assert.Single(Directory.GetFiles(Path.Combine(dataDir, "DataProtectionKeys"), "*.keys"));
        Assert.DoesNotContain("<key", File.ReadAllText(keyFile));

        await App.StopAsync();
        await App.DisposeAsync();
        App = ServerHost.Build(ServerStartupArguments.Parse(["--port", Client.BaseAddress!.Port.ToString()]),
            new GlobalAppSettings(new SettingsFileUpdater(Path.Combine(dataDir, "CyraRelSettings.json"), true)), new FileLoggerWriter(dataDir));
        await App.StartAsync();

        Assert.Equal(HttpStatusCode.NoContent, (await Client.GetAsync("/ui-api/license")).StatusCode);
    }

    // J21: a server of its own is not registered with the cloud, so it makes no key; the cloud
    // service (multitenancy) takes the key from the settings and sees its changes.
    [Fact]
    public async Task CategorisationApiKeyComesFromItsProvider()
    {
        Assert.Null(await Get<IWebCatApiKeyProvider>().GenerateApiKey());

        foreach (var apiKey in new[] { "key-1", "key-2" })
        {
            await UpdateSettingsAsync(updater =>
            {
                updater.Update("multitenancy.enabled", true);
                updater.Update("automaticCategoryAssignment.apiKey", apiKey);
            });

            Assert.Equal(apiKey, await Get<IWebCatApiKeyProvider>().GenerateApiKey());
        }
    }
}
