using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using CyveTor.Stubs.HolidayService;
using Oblatix.CyveTor.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.CyveTor.Server.LeaveOfAbsence.LeaveRequests;
using Oblatix.CyveTor.Server.Notifications;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Server.WorkFreeDays;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.StartupServices;
using Oblatix.CyveTor.Shared.Users;

namespace CyveTor.Server.Tests;

/// <summary>
/// Leave requests, their approval and the annual summary; public holidays loaded from the holiday
/// service stand-in and hand-edited work-free days, on a running server.
/// </summary>
public sealed class LeaveTests : RunningServerTests
{
    private ServerUser _admin = null!;
    private ServerUser _user = null!;

    /// <summary>An administrator (the approver) and a user, both active within the one seat, approval required.</summary>
    private async Task CreateApproverAndUserAsync()
    {
        (_admin, _user) = await CreateAdministratorAndUserAsync();
        await UpdateSettingsAsync(updater => updater.Update("leave.approvalRequired", true));
    }

    private object LeaveRequest(string from, string to) => new { userId = _user.UserId, from, to, leaveTypeId = 1, dayFractionType = "FullDay", approverId = _admin.UserId };

    private Task<JsonElement> RequestLeaveAsync(string from, string to) => SendAsync("CreateLeaveRequest", LeaveRequest(from, to));

    private Task<JsonElement> OperateAsync(JsonElement leave, LeaveOperation operation, string? notes = null)
        => SendAsync("ExecuteLeaveOperationRequest", new { leaveId = leave.GetProperty("id").GetInt32(), operation, approverId = _admin.UserId, approverNotes = notes, timestamp = leave.GetProperty("timestamp") });

    private async Task<string[]> NotificationKeysAsync(ServerUser user)
        => (await Get<NotificationService>().GetForUserAsync(user.UserId, false, CancellationToken.None)).Select(a => a.MessageLocalizationKey).ToArray();

    private async Task<JsonElement[]> LeavesOfUserAsync()
        => (await SendAsync("GetLeavesRequest", new { year = 2026, userId = _user.UserId })).EnumerateArray().Select(a => a.GetProperty("leave")).ToArray();

    // J52/J53: a user requests leave from an approver (an overlapping request is refused), the
    // approver is told, approves it, the user is told, and the leave's work days show in the
    // annual summary with the allowance left.
    [Fact]
    public async Task RequestedLeaveIsApprovedAndShowsInTheAnnualSummary()
    {
        await CreateApproverAndUserAsync();
        await SignInAsync("user@example.com", Password);
        var leave = await RequestLeaveAsync("2026-03-02", "2026-03-06");
        Assert.Equal("PendingApproval", leave.GetProperty("approvalStatus").GetString());
        Assert.Equal(HttpStatusCode.BadRequest, (await Client.PostAsJsonAsync("/ui-api/requests/CreateLeaveRequest", LeaveRequest("2026-03-06", "2026-03-09"))).StatusCode);
        Assert.Equal(["leave.createdNotification"], await NotificationKeysAsync(_admin));

        await SignInAsync("admin@example.com", Password);
        var listed = (await SendAsync("GetLeavesRequest", new { year = 2026, userId = _user.UserId })).EnumerateArray().Single();
        Assert.Contains("Approve", listed.GetProperty("allowedOperations").EnumerateArray().Select(a => a.GetString()));
        await OperateAsync(leave, LeaveOperation.Approve);
        Assert.Equal(["leave.approvedNotification"], await NotificationKeysAsync(_user));

        await Get<DocumentDatabase>().SaveAsync("AnnualLeaves", "1", new AnnualLeave(1, _user.UserId, 2026, 20), CancellationToken.None);
        // Over the year's end: only its 4 work days of 2026 count.
        await RequestLeaveAsync("2026-12-28", "2027-01-05");
        await UpdateSettingsAsync(updater => updater.Update("leave.annualLeaveAllowanceEnabled", true));
        var item = (await SendAsync("GetAnnualLeaveSummaryRequest", new { year = 2026 })).GetProperty("items").EnumerateArray()
            .Single(a => a.GetProperty("user").GetProperty("userId").GetInt32() == _user.UserId);
        Assert.Equal(9m, item.GetProperty("totalDays").GetDecimal());
        Assert.Equal(9m, item.GetProperty("leaveDays")[0].GetProperty("days").GetDecimal());
        Assert.Equal(11m, item.GetProperty("annualLeaveRemaining").GetProperty("remaining").GetDecimal());
    }

    // J52: a denied request is deleted and the user told with the notes; an approved leave's
    // deletion is requested from the approver, who approves it; the user may not approve.
    [Fact]
    public async Task DeniedRequestAndApprovedDeletionRemoveTheLeave()
    {
        await CreateApproverAndUserAsync();
        await SignInAsync("user@example.com", Password);
        var denied = await RequestLeaveAsync("2026-05-04", "2026-05-05");
        var deleted = await RequestLeaveAsync("2026-06-01", "2026-06-02");
        Assert.False((await Client.PostAsJsonAsync("/ui-api/requests/ExecuteLeaveOperationRequest",
            new { leaveId = denied.GetProperty("id").GetInt32(), operation = "Approve" })).IsSuccessStatusCode);

        await SignInAsync("admin@example.com", Password);
        await OperateAsync(denied, LeaveOperation.Deny, "Busy week");
        await OperateAsync(deleted, LeaveOperation.Approve);
        Assert.Equal(["leave.declinedNotification", "leave.approvedNotification"], await NotificationKeysAsync(_user));
        Assert.Contains(await Get<NotificationService>().GetForUserAsync(_user.UserId, false, CancellationToken.None), a => a.KeyValues!["[notes]"] == "Busy week");

        await SignInAsync("user@example.com", Password);
        await OperateAsync((await LeavesOfUserAsync()).Single(), LeaveOperation.RequestDelete);
        await SignInAsync("admin@example.com", Password);
        var requested = (await LeavesOfUserAsync()).Single();
        Assert.Equal("DeleteRequested", requested.GetProperty("approvalStatus").GetString());
        Assert.Contains("leave.deleteRequestedNotification", await NotificationKeysAsync(_admin));
        await OperateAsync(requested, LeaveOperation.ApproveDelete);
        Assert.Empty(await LeavesOfUserAsync());
        Assert.Equal("leave.deleteApprovedNotification", (await NotificationKeysAsync(_user)).Last());
    }

    // J54: with a country and the holiday stand-in's address set, saving the settings loads the
    // country's holidays on the timer into the years not entered by hand, and keeps the
    // hand-edited day; the country list comes from the stand-in.
    [Fact]
    public async Task CountrysHolidaysAreLoadedAndHandEditedDaysKept()
    {
        Assert.Contains(Get<IEnumerable<IStartupService>>(), a => a is WorkFreeDaysStartupService);
        var year = DateTime.UtcNow.Year;
        var dataFile = Path.GetTempFileName();
        File.WriteAllText(dataFile, JsonSerializer.Serialize(new HolidayData([new Country("Slovenia", "SI", new()
        {
            [year] = [new Holiday(new DateOnly(year, 1, 1), "New Year's Day")],
            [year + 1] = [new Holiday(new DateOnly(year + 1, 1, 1), "New Year's Day")]
        })]), JsonSerializerOptions.Web));
        var port = ServerStartTests.FreePort();
        await using var stub = HolidayServiceStub.Build(["--urls", $"http://localhost:{port}", dataFile]);
        await stub.StartAsync();
        await UpdateSettingsAsync(updater => updater.Update("workFreeDays.serviceUrl", $"http://localhost:{port}"));

        await SignInAsAdministratorAsync();
        var countries = await SendAsync("GetWorkFreeDaysCountriesRequest", new { });
        Assert.Equal("SI", countries[0].GetProperty("countryCode").GetString());
        var handEdited = new WorkDayWithName(new DateOnly(year + 1, 5, 5), "Hand-edited");
        await SendAsync("SaveWorkFreeDaysRequest", new { countryCode = "SI", manualEntryYears = new[] { year + 1 }, days = new[] { handEdited } });

        for (var i = 0; i < 100 && Get<GlobalAppSettings>().GetSnapshot().GetWorkFreeDays().Count < 2; i++)
            await Task.Delay(100);
        Assert.Equal([new WorkDayWithName(new DateOnly(year, 1, 1), "New Year's Day"), handEdited],
            Get<GlobalAppSettings>().GetSnapshot().GetWorkFreeDays().Values.OrderBy(a => a.Date));
        Assert.Equal("SI", (await SendAsync("GetWorkFreeDaysRequest", new { })).GetProperty("countryCode").GetString());
        await stub.StopAsync();
    }
}

/// <summary>
/// What the current user may do with a leave, by its state and the user's rights.
/// </summary>
public sealed class AllowedLeaveOperationsTests
{
    // own: the leave is the current user's; approver: may edit the user's leave; skip: may approve
    // its own; required: approval required; status null: a leave to create.
    [Theory]
    [InlineData(true, false, false, true, null, "Create")]
    [InlineData(false, false, false, true, null, "")]
    [InlineData(false, true, false, true, null, "Create")]
    [InlineData(true, false, false, false, LeaveApprovalStatus.ApprovalNotRequired, "Update,Delete")]
    [InlineData(true, false, false, true, LeaveApprovalStatus.PendingApproval, "Update,Delete")]
    [InlineData(true, true, false, true, LeaveApprovalStatus.PendingApproval, "Update,Delete")]
    [InlineData(true, true, true, true, LeaveApprovalStatus.PendingApproval, "Update,Approve,Deny,Delete")]
    [InlineData(false, true, false, true, LeaveApprovalStatus.PendingApproval, "Update,Approve,Deny,Delete")]
    [InlineData(true, false, false, true, LeaveApprovalStatus.Approved, "RequestDelete")]
    [InlineData(false, true, false, true, LeaveApprovalStatus.Approved, "Update,Delete")]
    [InlineData(true, false, false, true, LeaveApprovalStatus.DeleteRequested, "CancelDelete")]
    [InlineData(false, true, false, true, LeaveApprovalStatus.DeleteRequested, "DenyDelete,ApproveDelete")]
    [InlineData(false, false, false, true, LeaveApprovalStatus.Approved, "")]
    public void FollowTheLeaveStateAndTheUsersRights(bool own, bool approver, bool skip, bool required, LeaveApprovalStatus? status, string expected)
    {
        var operations = AllowedLeaveOperations.Get(1, own ? 1 : 2, false, status, approver, skip, required);
        Assert.Equal(expected, string.Join(",", operations.Order()));
    }
}
