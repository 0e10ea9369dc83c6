using System.Net;
using System.Net.Http.Json;
using System.Text;
using Oblatix.CyveTor.Server.Notifications;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Services;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Ui;
using Oblatix.CyveTor.Shared.Users;

namespace CyveTor.Server.Tests;

/// <summary>
/// UI requests by name, favourite links, notifications and screenshot settings on a running server.
/// </summary>
public sealed class UiRequestsTests : RunningServerTests
{
    private Task<HttpResponseMessage> SendAsync(string requestName, string json)
        => Client.PostAsync($"/ui-api/requests/{requestName}", new StringContent(json, Encoding.UTF8, "application/json"));

    private FavoriteLink[] GetFavoriteLinks(int userId)
        => Get<GlobalAppSettings>().GetSnapshot(SettingsScopes.UserOnly(userId)).Get<FavoriteLink[]>("favoriteLinks") ?? [];

    // J31/J35: a request is found by its type name in any case; unsigned 401, unknown 404, a JSON
    // null 400; a user adds a favourite link once, however often, and removes it.
    [Fact]
    public async Task SignedInUserAddsAndRemovesAFavoriteLinkByRequestName()
    {
        const string add = """{"url":"/private/reports/attendance","add":true,"type":"Report"}""";
        Assert.Equal(HttpStatusCode.Unauthorized, (await SendAsync("AddOrRemoveFavoriteLinkRequest", add)).StatusCode);
        var user = await CreateActivatedUserAsync("user@example.com");
        await SignInAsync("user@example.com", Password);

        Assert.Equal(HttpStatusCode.NotFound, (await SendAsync("NoSuchRequest", add)).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await SendAsync("AddOrRemoveFavoriteLinkRequest", "null")).StatusCode);
        var response = await SendAsync("addOrRemoveFavoriteLinkRequest", add);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Empty(await response.Content.ReadAsByteArrayAsync());
        await SendAsync("AddOrRemoveFavoriteLinkRequest", add);
        Assert.Equal([new FavoriteLink("/private/reports/attendance", FavoriteLinkType.Report)], GetFavoriteLinks(user.UserId));

        await SendAsync("AddOrRemoveFavoriteLinkRequest", add.Replace("true", "false"));
        Assert.Empty(GetFavoriteLinks(user.UserId));
    }

    // J31/J52: requests that don't fit give answers: a body that doesn't fit its request (a date in
    // another form) 400, the code's own argument check (a user without a username) 400, a leave
    // changed since it was read 409.
    [Fact]
    public async Task RequestErrorsGetTheirAnswers()
    {
        await SignInAsAdministratorAsync();
        var adminId = (await Get<IUserDatabase>().GetAllUsersAsync(CancellationToken.None)).Single().UserId;
        Assert.Equal(HttpStatusCode.BadRequest, (await SendAsync("CreateLeaveRequest",
            $$"""{"userId":{{adminId}},"from":"10.3.2025","to":"2025-03-10","leaveTypeId":1,"dayFractionType":"FullDay"}""")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await PostAsync("/ui-api/users", "displayName", "Bob")).StatusCode);

        var leave = await SendAsync("CreateLeaveRequest", new { userId = adminId, from = "2025-03-10", to = "2025-03-10", leaveTypeId = 1, dayFractionType = "FullDay" });
        var update = new { leaveId = leave.GetProperty("id").GetInt32(), from = "2025-03-11", to = "2025-03-11", leaveTypeId = 1, dayFractionType = "FullDay", timestamp = leave.GetProperty("timestamp") };
        await SendAsync("UpdateLeaveRequest", update);
        Assert.Equal(HttpStatusCode.Conflict, (await Client.PostAsJsonAsync("/ui-api/requests/UpdateLeaveRequest", update)).StatusCode);
    }

    // J36: a user reads its notifications' text with the values put in and marks them read; it
    // can't mark another user's, and sees system notifications only as an administrator.
    [Fact]
    public async Task UserReadsAndMarksItsNotifications()
    {
        var user = await CreateActivatedUserAsync("user@example.com");
        var notifications = Get<NotificationService>();
        var own = await notifications.CreateAsync(new CreateNotification(user.UserId, null, NotificationType.Info, null, "[user] left", new Dictionary<string, string> { ["[user]"] = "Bob" }), CancellationToken.None);
        var other = await notifications.CreateAsync(new CreateNotification(user.UserId + 1, null, NotificationType.Info, null, "other", null), CancellationToken.None);
        await notifications.CreateAsync(CreateNotification.System("key", NotificationType.Warning, "private/administration/connectionsConfiguration", "system"), CancellationToken.None);
        await SignInAsync("user@example.com", Password);

        var list = await Client.GetFromJsonAsync<NotificationView[]>("/ui-api/notifications");
        Assert.Equal([new NotificationView(own.NotificationId, "Bob left", false)], list!);
        (await Client.PostAsJsonAsync("/ui-api/notifications/markAsRead", new { notificationIds = new[] { own.NotificationId, other.NotificationId } })).EnsureSuccessStatusCode();
        Assert.True((await Client.GetFromJsonAsync<NotificationView[]>("/ui-api/notifications"))!.Single().IsRead);
        Assert.False((await notifications.GetForUserAsync(user.UserId + 1, false, CancellationToken.None)).Single().IsRead);
    }

    private sealed record NotificationView(int NotificationId, string Message, bool IsRead);

    // J33: an administrator saves screenshot settings and reads them back; turning them off keeps
    // the folder and days.
    [Fact]
    public async Task AdministratorSavesScreenshotSettings()
    {
        await SignInAsAdministratorAsync();
        var form = new Dictionary<string, string> { ["screenshotsEnabled"] = "true", ["path"] = "/data/shots", ["isPathDefault"] = "false", ["daysLimitValue"] = "30" };
        (await Client.PostAsync("/ui-api/screenshotsSettings", new FormUrlEncodedContent(form))).EnsureSuccessStatusCode();
        Assert.Equal(new ScreenshotsView(true, "/data/shots", 30), await Client.GetFromJsonAsync<ScreenshotsView>("/ui-api/screenshotsSettings"));

        (await PostAsync("/ui-api/screenshotsSettings", "screenshotsEnabled", "false")).EnsureSuccessStatusCode();
        Assert.Equal(new ScreenshotsView(false, "/data/shots", 30), await Client.GetFromJsonAsync<ScreenshotsView>("/ui-api/screenshotsSettings"));
    }

    private sealed record ScreenshotsView(bool Enabled, string? Dir, int? KeepDays);
}
