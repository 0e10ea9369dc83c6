using System.Net;
using System.Text.Json;
using Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.Setup;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Shared.Users;

namespace CyveTor.Server.Tests;

/// <summary>
/// The client deployment file (ui-api/setup) on a running server.
/// </summary>
public sealed class ClientSetupTests : RunningServerTests
{
    // J14: with no deployment file set there is none to show; the download is the server's
    // address with overriding forbidden; checkUser tells valid, locked and unknown users apart.
    // A user who may not create setups gets neither.
    [Fact]
    public async Task DeploymentFileIsDownloadedAndClientUsersChecked()
    {
        await CreateAdministratorAndUserAsync();
        await SignInAsync("user@example.com", Password);
        Assert.Equal(HttpStatusCode.Forbidden, (await Client.PostAsync("/ui-api/setup", null)).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await Client.GetAsync("/ui-api/setup/checkUser?clientUsername=user@example.com")).StatusCode);
        (await SignInAsync("admin@example.com", Password)).EnsureSuccessStatusCode();
        Assert.Equal(HttpStatusCode.NoContent, (await Client.GetAsync("/ui-api/setup")).StatusCode);

        var response = await Client.PostAsync("/ui-api/setup", null);
        Assert.Contains("CyveTorTrackerSettings.json", response.Content.Headers.ContentDisposition?.ToString() ?? response.Headers.ToString());
        var file = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
        Assert.Equal(("forbid", Client.BaseAddress!.GetLeftPart(UriPartial.Authority)),
            (file.GetProperty("_override").GetString(), file.GetProperty("server").GetProperty("url").GetString()));

        await Get<UserService>().CreateUserAsync(new CyveTorUser("locked@example.com", lockSecret: "lock"), CancellationToken.None);
        Assert.Equal(new[] { ClientValidStatus.Valid, ClientValidStatus.Locked, ClientValidStatus.Invalid }.Select(a => ((int)a).ToString()), await Task.WhenAll(
            new[] { "ADMIN@example.com", "locked@example.com", "nobody@example.com" }.Select(a => Client.GetStringAsync($"/ui-api/setup/checkUser?clientUsername={a}"))));
    }
}
