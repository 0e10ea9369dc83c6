/*
 * Runs the work-time report requests against a running test server on one fixed week.
 * CreateWeekAsync creates an administrator and a user and sets 8 expected hours with presence
 * required from 9:00 to 17:00. It fixes the client's current time through a header, uploads each
 * user's application activity and files the user's leave, leaving the client signed in as the
 * administrator. Each test then sends named requests and compares fields of the JSON reply with
 * values worked out by hand from that week. WorkTimeRulesTests checks DayWorkSummary on its own,
 * with no server, for expected work time and for how a shifted day start splits night work.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Oblatix.CyveTor.Server.Controllers.WebSite.Personal.Dashboard;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.Security.SecurityTypes;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Server.WorkFreeDays;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Intervals;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Ui;
using Oblatix.CyveTor.Shared.Users;

namespace CyveTor.Server.Tests;

/// <summary>
/// Work-time reports on a running server: two users' uploaded days of the week of 9 March 2026
/// (today is Friday 13 March), 8 expected hours, presence required 9:00 to 17:00, and the user's
/// leave on Wednesday and next Monday.
/// </summary>
public sealed class WorkTimeReportsTests : RunningServerTests
{
    /// <summary>
    /// Set by CreateWeekAsync. Until it runs, these fields are null.
    /// </summary>
    private ServerUser _admin = null!;
    private ServerUser _user = null!;

    /// <summary>
    /// Builds one upload document with a single application group and one activity per interval,
    /// all in that group. The times carry no offset.
    /// </summary>
    private static string Day(string environmentId, params (string Start, string End)[] activities) => JsonSerializer.Serialize(new
    {
        schemaName = "CyveTor/Applications",
        environment = new { environmentId },
        groups = new[] { new { id = "g1", displayName = "Editor", displayKey = "editor.exe" } },
        activities = activities.Select(a => new { displayName = "report.docx", groupId = "g1", startTime = a.Start, endTime = a.End }),
    });

    /// <summary>
    /// Signing in first makes the upload belong to that user. It also changes which user the shared
    /// client acts as for later requests.
    /// </summary>
    private async Task UploadAsync(string username, string day)
    {
        await SignInAsync(username, Password);
        await UploadAsync(day);
    }

    /// <summary>
    /// The user: Monday 9-17, Tuesday 10-17 (late, short), Wednesday on leave, Thursday nothing,
    /// Friday 9-12 (early); the administrator: Monday 8-18. Signed in as the administrator.
    /// </summary>
    private async Task CreateWeekAsync()
    {
        (_admin, _user) = await CreateAdministratorAndUserAsync();
        // Both settings are switched on: 8 expected hours, and presence required from 9:00 to
        // 17:00.
        await UpdateSettingsAsync(a =>
        {
            a.Update("workTime.expectedWorkHours", new WorkTimeExpectedWorkHours(true, 8));
            a.Update("workTime.requiredPresence", new WorkTimeRequiredPresence(true, new TimeOnly(9, 0), new TimeOnly(17, 0)));
        });
        // The header fixes the current time at 15:00 on the Friday. The Friday therefore counts as
        // today, still unfinished, and the following Monday as upcoming.
        Client.DefaultRequestHeaders.Add("Client-Time", "2026-03-13T15:00:00.0000000+00:00");

        // The user's activity: Monday 8 hours, Tuesday 7 hours starting at 10:00, Friday 3 hours
        // ending at 12:00. Wednesday and Thursday have nothing.
        await UploadAsync("user@example.com", Day("laptop-1", ("2026-03-09T09:00:00", "2026-03-09T17:00:00"), ("2026-03-10T10:00:00", "2026-03-10T17:00:00"),
            ("2026-03-13T09:00:00", "2026-03-13T12:00:00")));
        // Filed while still signed in as the user: a full day on the Wednesday and the following
        // Monday to Tuesday.
        foreach (var (from, to) in new[] { ("2026-03-11", "2026-03-11"), ("2026-03-16", "2026-03-17") })
            await SendAsync("CreateLeaveRequest", new { userId = _user.UserId, from, to, leaveTypeId = 1, dayFractionType = "FullDay" });
        // The administrator's upload comes last, so later requests run as the administrator. Their
        // only day is Monday, with 10 hours.
        await UploadAsync("admin@example.com", Day("desktop-1", ("2026-03-09T08:00:00", "2026-03-09T18:00:00")));
    }

    /// <summary>
    /// Covers Monday to Friday. By default it asks for the user alone; the tests that pass an empty
    /// array get rows for both users.
    /// </summary>
    private object Range(object? userIds = null, int groupBy = 2) => new { from = "2026-03-09", to = "2026-03-13", userIds = userIds ?? new[] { _user.UserId.ToString() }, groupBy };

    /// <summary>
    /// Single throws unless exactly one row has that name, so a missing or duplicated user fails
    /// the test.
    /// </summary>
    private JsonElement Of(JsonElement items, string name) => items.EnumerateArray().Single(a => a.GetProperty("groupName").GetString() == name);

    // J46: the attendance summary counts the user's active, absent and leave work days; the days
    // show active, leave and absent; the export has those rows.
    [Fact]
    public async Task AttendanceShowsActiveAbsentAndLeaveDaysAndExportsThem()
    {
        await CreateWeekAsync();
        var summary = await SendAsync("GetAttendanceReportsRequest", Range(Array.Empty<string>()));
        var user = Of(summary.GetProperty("items"), _user.DisplayName);
        // Active on Monday, Tuesday and Friday, absent on Thursday, on leave on Wednesday: 3 + 1 +
        // 1 = 5 work days.
        Assert.Equal((3, 1, 1, 5), (user.GetProperty("activeWorkdayCount").GetInt32(), user.GetProperty("absentWorkdayCount").GetInt32(),
            user.GetProperty("leaveWorkdaysCount").GetInt32(), user.GetProperty("totalWorkdayCount").GetInt32()));
        // Ten work days is five days for each of the two users.
        Assert.Equal(10, summary.GetProperty("header").GetProperty("totalWorkdays").GetInt32());

        var details = await SendAsync("GetAttendanceDetailsRequest", new { from = "2026-03-09", to = "2026-03-13", userIds = new[] { _user.UserId.ToString() },
            groupBy = 2, attendanceFilter = "0", singleUserDetails = true });
        // Items are ordered by day, so index 0 is Monday, 2 is Wednesday and 3 is Thursday.
        var items = details.GetProperty("items").EnumerateArray().ToArray();
        Assert.Equal("Active", items[0].GetProperty("users")[0].GetProperty("attendanceStatus").GetString());
        Assert.Equal("Annual leave", items[2].GetProperty("leaveTypesWithUsers")[0].GetProperty("type").GetProperty("name").GetString());
        Assert.Equal("Absent", items[3].GetProperty("users")[0].GetProperty("attendanceStatus").GetString());

        var export = await Client.PostAsJsonAsync("/ui-api/requests/AttendanceExportUserDetailsRequest", new { from = "2026-03-09", to = "2026-03-13",
            userIds = new[] { _user.UserId.ToString() }, groupBy = 2, daysOfWeek = "", hoursOfDay = "", attendanceFilter = "0", exportType = "csv" });
        // Splitting on CRLF with empty entries removed ignores the trailing line break.
        var rows = (await export.Content.ReadAsStringAsync()).Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal(["Name,Date,Status", $"{_user.DisplayName},2026-03-09,Active", $"{_user.DisplayName},2026-03-10,Active", $"{_user.DisplayName},2026-03-11,Annual leave",
            $"{_user.DisplayName},2026-03-12,Absent", $"{_user.DisplayName},2026-03-13,Active"], rows);

        // A team's export grouped by user has every member's rows, each with only its own leave.
        var team = await Get<TeamDatabase>().SaveAsync(new Team { Name = "Sales", Members = [new TeamMember(_user.UserId), new TeamMember(_admin.UserId)] }, CancellationToken.None);
        export = await Client.PostAsJsonAsync("/ui-api/requests/AttendanceExportUserDetailsRequest", new { from = "2026-03-09", to = "2026-03-13",
            teamId = team.TeamId, groupBy = 2, daysOfWeek = "", hoursOfDay = "", attendanceFilter = "0", exportType = "csv" });
        rows = (await export.Content.ReadAsStringAsync()).Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
        // Eleven rows: the header plus five days for each of the two members.
        Assert.Equal(11, rows.Length);
        Assert.Contains($"{_user.DisplayName},2026-03-11,Annual leave", rows);
        Assert.Contains($"{_admin.DisplayName},2026-03-11,Absent", rows);
    }

    // J47: overtime counts the finished days against 8 expected hours (none on leave); details and
    // export give each day's start, end, work time and overtime.
    [Fact]
    public async Task OvertimeAgreesWithTheUploadedHoursAndTheExpectedWorkTime()
    {
        await CreateWeekAsync();
        var items = (await SendAsync("GetOvertimeRequest", Range(Array.Empty<string>()))).GetProperty("items");
        // Only finished days count, so the Friday is left out. The user has Monday 8 − 8 = 0,
        // Tuesday 7 − 8 = −1, Wednesday on leave 0 and Thursday 0 − 8 = −8, which makes −9 hours.
        Assert.Equal(-9 * 3600, Of(items, _user.DisplayName).GetProperty("overtime").GetProperty("seconds").GetInt64());
        // The administrator has Monday 10 − 8 = +2 and −8 on each of Tuesday to Thursday, which
        // gives 2·3600 − 3·8·3600 seconds.
        Assert.Equal(2 * 3600 - 3 * 8 * 3600, Of(items, _admin.DisplayName).GetProperty("overtime").GetProperty("seconds").GetInt64());

        // The reply is an array, and the first entry's value holds the user's days. Index 1 is
        // Tuesday and index 2 is Wednesday.
        var days = (await SendAsync("GetOvertimeDetailsRequest", Range()))[0].GetProperty("value");
        Assert.Equal(("10:00:00", -3600L), (days[1].GetProperty("startTime").GetString(), days[1].GetProperty("overtime").GetProperty("seconds").GetInt64()));
        Assert.Equal("Annual leave", days[2].GetProperty("leaveType").GetProperty("name").GetString());

        var export = await Client.PostAsJsonAsync("/ui-api/requests/OvertimeExportRequest", new { from = "2026-03-09", to = "2026-03-13",
            userIds = new[] { _user.UserId.ToString() }, groupBy = 2, exportType = "Csv" });
        // Tuesday's row: from 10:00 to 17:00, 7 hours worked, one hour short of 8.
        Assert.Contains($"{_user.DisplayName},2026-03-10,10:00,17:00,7:00,-1:00", await export.Content.ReadAsStringAsync());
    }

    // J48: the start/end report averages the user's days with activity and counts the late and
    // early ones; the details give each day, for both users their average active time.
    [Fact]
    public async Task StartEndReportCountsLateAndEarlyDays()
    {
        await CreateWeekAsync();
        var user = Of((await SendAsync("GetStartEndReportRequest", Range())).GetProperty("items"), _user.DisplayName);
        // Start times of 9:00, 10:00 and 9:00 average to 28 / 3 hours, i.e. 9:20. Tuesday starts
        // after 9:00, so it is late; Friday ends at 12:00, before 17:00, so it is early.
        Assert.Equal((9 * 3600 + 20 * 60, 1, 1), (user.GetProperty("averageStartTime").GetInt32(), user.GetProperty("daysLateForWork").GetInt32(),
            user.GetProperty("daysEarlyLeave").GetInt32()));

        var tuesday = (await SendAsync("GetStartEndDetailsRequest", Range())).GetProperty("items")[1];
        // Tuesday starts at 36000 seconds, which is 10:00. It lasts 7 hours, one hour below the
        // expected 8.
        Assert.Equal((36000, 7 * 3600, -3600), (tuesday.GetProperty("startTime").GetInt32(), tuesday.GetProperty("duration").GetInt32(),
            tuesday.GetProperty("durationDiff").GetInt32()));
        var monday = (await SendAsync("GetStartEndDetailsRequest", Range(new[] { _user.UserId.ToString(), _admin.UserId.ToString() }))).GetProperty("items")[0];
        // On Monday the user has 8 hours and the administrator 10, so the average is 9 hours.
        Assert.Equal(9 * 3600, monday.GetProperty("averageActiveTime").GetInt32());
    }

    // J49: the team dashboard lists the user's late day, short days, missing day, the leave and
    // the upcoming leave.
    [Fact]
    public async Task TeamDashboardShowsViolationsAndLeave()
    {
        await CreateWeekAsync();
        // The previous period is the week before, which has no uploads.
        var dashboard = await SendAsync("GetTeamDashboardDayWorkSummaryRequest", new { currentPeriodFrom = "2026-03-09", currentPeriodTo = "2026-03-13",
            previousPeriodFrom = "2026-03-02", previousPeriodTo = "2026-03-06", userIds = new[] { _user.UserId.ToString() } });
        Assert.Equal("2026-03-10", dashboard.GetProperty("startEndViolations")[0].GetProperty("arrivedLate")[0].GetString());
        Assert.Equal(2, dashboard.GetProperty("workTimeViolations")[0].GetProperty("days").GetInt32());
        // Thursday is the only working day in the period with neither activity nor leave.
        Assert.Equal("2026-03-12", dashboard.GetProperty("usersMissingData")[0].GetProperty("days")[0].GetString());
        // Only the Wednesday's leave falls inside the current period.
        Assert.Equal(1, dashboard.GetProperty("periodicalComparisonData").GetProperty("currentLeaveDays").GetInt32());
        Assert.Equal("2026-03-16", dashboard.GetProperty("upcomingLeaves")[0].GetProperty("from").GetString());
    }

    // J50: the personal dashboard compares the week with the one before and shows the violations,
    // today and the upcoming leave.
    [Fact]
    public async Task PersonalDashboardShowsViolationsAndLeave()
    {
        await CreateWeekAsync();
        await SignInAsync("user@example.com", Password);
        // The range runs to the Sunday. Signed in as the user, the dashboard shows the user's own
        // data.
        var dashboard = await SendAsync("GetPersonalDashboardRequest", new { from = "2026-03-09", to = "2026-03-15", previousFrom = "2026-03-02", previousTo = "2026-03-08" });
        var status = dashboard.GetProperty("comparison").GetProperty("currentComparisonRange").GetProperty("workStatus");
        Assert.Equal((3, 1, 1), (status.GetProperty("workedDays").GetInt32(), status.GetProperty("leaveDays").GetInt32(), status.GetProperty("missingDays").GetInt32()));
        // The user left at 12:00 on the Friday, before presence ends at 17:00.
        Assert.Equal("2026-03-13", dashboard.GetProperty("startEndViolations").GetProperty("leftEarly")[0].GetString());
        // Today's work time is the Friday's 3 hours, from 9:00 to 12:00.
        Assert.Equal(3 * 3600, dashboard.GetProperty("today").GetProperty("workTime").GetProperty("seconds").GetInt64());
        Assert.Equal(("2026-03-16", "2026-03-17"), (dashboard.GetProperty("upcomingLeave").GetProperty("from").GetString(),
            dashboard.GetProperty("upcomingLeave").GetProperty("to").GetString()));
    }

    // J51: one group's hours by person.
    [Fact]
    public async Task SingleGroupUsageIsBrokenDownByPerson()
    {
        await CreateWeekAsync();
        // The group key matches the displayKey of the one group in every upload.
        var usage = await SendAsync("GetSingleGroupByUserUsageRequest", new { from = "2026-03-09", to = "2026-03-13", groupKey = "editor.exe" });
        // The administrator has 10 hours and the user 8 + 7 + 3 = 18. Ordering by hours makes the
        // comparison independent of reply order.
        Assert.Equal([(_admin.DisplayName, 10.0), (_user.DisplayName, 18.0)],
            usage.EnumerateArray().Select(a => (a.GetProperty("name").GetString(), a.GetProperty("totalHours").GetDouble())).OrderBy(a => a.Item2));
    }
}

/// <summary>
/// The rules the day summaries rest on: the shifted day, half-day leave, work-free and additional
/// work days.
/// </summary>
public sealed class WorkTimeRulesTests
{
    /// <summary>
    /// Everything except the date and the kind of day is fixed: 8 expected hours and one activity
    /// interval given as 9·3600 to 13·3600.
    /// </summary>
    private static DayWorkSummary Create(string date, WorkDayWithName? workFreeDay = null, WorkDayWithName? additionalWorkDay = null, LeaveDay? leaveDay = null)
        => DayWorkSummary.Create(DateOnly.Parse(date), workFreeDay, additionalWorkDay, leaveDay, true, true, false, new TimeSpanSeconds(8 * 3600), null,
            ActiveTimeSource.CyveTorAppUsage, default, [new(new(9 * 3600), new(13 * 3600))], [], []);

    [Fact]
    public void ExpectedWorkTimeFollowsLeaveAndWorkFreeDays()
    {
        // On an ordinary Monday the full 8 hours are expected.
        Assert.Equal(8 * 3600, Create("2026-03-09").ExpectedWorkTime.Seconds);
        // Half-day leave halves the expectation to 4 hours. Full-day leave and a work-free day
        // bring it to 0.
        Assert.Equal(4 * 3600, Create("2026-03-09", leaveDay: new LeaveDay(new LeaveType(1), DayFractionType.HalfDay)).ExpectedWorkTime.Seconds);
        Assert.Equal(0, Create("2026-03-09", leaveDay: new LeaveDay(new LeaveType(1), DayFractionType.FullDay)).ExpectedWorkTime.Seconds);
        Assert.Equal(0, Create("2026-03-09", workFreeDay: new(DateOnly.Parse("2026-03-09"), "Holiday")).ExpectedWorkTime.Seconds);
        // A Saturday declared an additional work day gets the full 8 hours.
        Assert.Equal(8 * 3600, Create("2026-03-14", additionalWorkDay: new(DateOnly.Parse("2026-03-14"), "Saturday shift")).ExpectedWorkTime.Seconds);
    }

    [Fact]
    public void DayStartShiftPutsNightWorkInThePreviousDay()
    {
        // With the day starting at 04:00, work from 22:00 to 06:00 splits into 22:00 to 04:00, 6
        // hours counted on the first day, and 04:00 to 06:00, 2 hours counted on the next.
        var days = new[] { Interval.Create(new DateTimeSeconds(new DateTime(2026, 3, 9, 22, 0, 0)), new DateTimeSeconds(new DateTime(2026, 3, 10, 6, 0, 0))) }
            .GetTimeIntervalsByShiftedDay(new DayStartShift(4)).ToArray();
        Assert.Equal([DateOnly.Parse("2026-03-09"), DateOnly.Parse("2026-03-10")], days.Select(a => a.Key));
        Assert.Equal(6 * 3600, DayWorkSummary.GetActiveTime(days[0].Value).Seconds);
        Assert.Equal(2 * 3600, DayWorkSummary.GetActiveTime(days[1].Value).Seconds);
    }
}
