/*
 * Tests mail on a running server through a mail relay stub that stores what it receives and serves
 * it back by recipient. StartRelayAsync starts the relay and points mailing.url at it, along with
 * any extra settings; each test reads the mails back through MailsToAsync. Account mails are
 * checked by following the set-password link in their HTML body. The scheduled team daily report
 * is driven by calling its sender with chosen UTC times. A pure test checks how the schedule
 * computes its next time across catch-up, weekdays and a summer-time change.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;
using CyveTor.Stubs.MailRelay;
using Microsoft.AspNetCore.Builder;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.LeaveOfAbsence.LeaveRequests;
using Oblatix.CyveTor.Server.Mailing;
using Oblatix.CyveTor.Server.ProductivityAndCategories;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Server.Timesheets.EmailReports;
using Oblatix.CyveTor.Server.Web.ScopedTasks;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.ProductivityAndCategories.Settings;
using Oblatix.CyveTor.Shared.StartupServices;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Users;

namespace CyveTor.Server.Tests;

/// <summary>
/// Mails on a running server through the web-mail relay stand-in: account mails with their
/// set-password links, and the scheduled team daily report.
/// </summary>
public sealed class MailTests : RunningServerTests, IAsyncLifetime
{
    /// <summary>
    /// Stays null in tests that never start the relay; DisposeAsync checks for that.
    /// </summary>
    private WebApplication _relay = null!;
    private string _relayUrl = null!;

    /// <summary>
    /// Applies mailing.url and the extra key/value settings in one settings update after the relay
    /// is listening, so the server's first mail already goes to it.
    /// </summary>
    private async Task StartRelayAsync(params (string Key, object Value)[] settings)
    {
        _relayUrl = $"http://localhost:{ServerStartTests.FreePort()}";
        // The relay takes its listen URL and a fresh temporary directory as command-line
        // arguments.
        _relay = MailRelayStub.Build(["--urls", _relayUrl, Directory.CreateTempSubdirectory().FullName]);
        await _relay.StartAsync();
        await UpdateSettingsAsync(updater =>
        {
            updater.Update("mailing.url", _relayUrl + "/mails");
            foreach (var (key, value) in settings)
                updater.Update(key, value);
        });
    }

    /// <summary>
    /// Queries the relay's stored mails by recipient and returns each stored item's "mail" object,
    /// in the order the relay lists them.
    /// </summary>
    private async Task<JsonElement[]> MailsToAsync(string address)
    {
        using var client = new HttpClient();
        return (await client.GetFromJsonAsync<JsonElement[]>($"{_relayUrl}/mails?to={address}"))!.Select(a => a.GetProperty("mail")).ToArray();
    }

    /// <summary>
    /// The first content part's value; the tests treat it as the HTML body.
    /// </summary>
    private static string Content(JsonElement mail) => mail.GetProperty("contents")[0].GetProperty("value").GetString()!;

    /// <summary>
    /// Takes the first href in the body and HTML-decodes it, so an `&amp;amp;` in the link's query
    /// turns back into `&amp;` before it is posted.
    /// </summary>
    private static string Link(JsonElement mail) => WebUtility.HtmlDecode(Regex.Match(Content(mail), "href=\"([^\"]+)\"").Groups[1].Value);

    /// <summary>
    /// Posts the username and new password as a form to the mailed link. Status 204 means the
    /// password was set; 400 means the link, user or password was refused.
    /// </summary>
    private Task<HttpResponseMessage> SetPasswordAsync(string link, string username, string password)
        => Client.PostAsync(link, new FormUrlEncodedContent(new Dictionary<string, string> { ["username"] = username, ["password"] = password }));

    /// <summary>
    /// Disposes the relay only if it was started, then runs the base cleanup.
    /// </summary>
    public new async Task DisposeAsync()
    {
        if (_relay != null)
            await _relay.DisposeAsync();
        await base.DisposeAsync();
    }

    // J23: a new user gets its activation mail; its link sets the password and activates the user.
    [Fact]
    public async Task NewUserActivatesThroughTheLinkOfItsActivationMail()
    {
        await StartRelayAsync();
        await SignInAsAdministratorAsync();
        (await PostAsync("/ui-api/users", "username", "bob@example.com")).EnsureSuccessStatusCode();

        var mail = (await MailsToAsync("bob@example.com")).Single();
        Assert.Equal("Activate your CyveTor Server account", mail.GetProperty("subject").GetString());
        // The mailed link alone is enough to set the new user's password, which is answered with
        // 204.
        Assert.Equal(HttpStatusCode.NoContent, (await SetPasswordAsync(Link(mail), "bob@example.com", "Bob-passw0rd")).StatusCode);

        // One seat: the administrator makes way for Bob.
        var users = Get<IUserDatabase>();
        foreach (var user in await users.GetAllUsersAsync(CancellationToken.None))
            await users.SaveAsync(user with { ActiveStatus = user.Username == "bob@example.com" ? UserActiveStatus.Active : UserActiveStatus.Archived }, CancellationToken.None);
        // Signs in with the password set through the link, proving the account was activated.
        Assert.Equal(HttpStatusCode.OK, (await SignInAsync("bob@example.com", "Bob-passw0rd")).StatusCode);
    }

    // J24: a forgotten password's mail links to a reset of the password.
    [Fact]
    public async Task ForgottenPasswordIsResetThroughTheLinkOfItsMail()
    {
        await StartRelayAsync();
        await SignInAsAdministratorAsync();
        Assert.Equal(HttpStatusCode.NoContent, (await PostAsync("/ui-api/login/forgotPassword", "username", "admin@example.com")).StatusCode);

        var mail = (await MailsToAsync("admin@example.com")).Single();
        Assert.Equal("Reset your CyveTor Server password", mail.GetProperty("subject").GetString());
        Assert.Equal(HttpStatusCode.NoContent, (await SetPasswordAsync(Link(mail), "admin@example.com", "New-passw0rd")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await SignInAsync("admin@example.com", "New-passw0rd")).StatusCode);
    }

    // J23/J24: a link works once and for its own user only, with a password the policy allows; an
    // unknown user gets no mail, one not yet activated its activation secret again; a mail the
    // relay refuses is recorded on the user.
    [Fact]
    public async Task SetPasswordLinksAndAccountMailsKeepTheirRules()
    {
        await StartRelayAsync();
        await SignInAsAdministratorAsync();
        await PostAsync("/ui-api/login/forgotPassword", "username", "admin@example.com");
        var link = Link((await MailsToAsync("admin@example.com")).Single());
        // One link is tried four times in a row: a password too short is refused, another username
        // is refused, the owner with a valid password succeeds, and reusing the link afterwards is
        // refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await SetPasswordAsync(link, "admin@example.com", "short")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await SetPasswordAsync(link, "other@example.com", "New-passw0rd")).StatusCode);
        Assert.Equal(HttpStatusCode.NoContent, (await SetPasswordAsync(link, "admin@example.com", "New-passw0rd")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await SetPasswordAsync(link, "admin@example.com", "Other-passw0rd")).StatusCode);

        // The response is not checked; only the absence of any mail to the unknown address is
        // asserted.
        await PostAsync("/ui-api/login/forgotPassword", "username", "nobody@example.com");
        Assert.Empty(await MailsToAsync("nobody@example.com"));

        // Signs in again with the password that was just set before creating the next user.
        await SignInAsync("admin@example.com", "New-passw0rd");
        (await PostAsync("/ui-api/users", "username", "bob@example.com")).EnsureSuccessStatusCode();
        await PostAsync("/ui-api/login/forgotPassword", "username", "bob@example.com");
        var mails = await MailsToAsync("bob@example.com");
        Assert.Equal(["Activate your CyveTor Server account", "Reset your CyveTor Server password"], mails.Select(a => a.GetProperty("subject").GetString()));
        // A user not yet activated gets a reset-subject mail that carries the same link, and so
        // the same secret, as its activation mail.
        Assert.Equal(Link(mails[0]), Link(mails[1]));

        // With the relay stopped, the activation mail fails. The user is still created, and
        // MailError records the failed mail's subject.
        await _relay.StopAsync();
        var carol = await (await PostAsync("/ui-api/users", "username", "carol@example.com")).Content.ReadFromJsonAsync<JsonElement>();
        var saved = await Get<IUserDatabase>().GetUserAsync(carol.GetProperty("userId").GetInt32(), CancellationToken.None);
        Assert.Equal("Activate your CyveTor Server account", saved!.MailError);
    }

    // J55: a daily team report set for 17:00 goes out on the run after that time with the team's
    // figures of the day and the previous work day, once.
    [Fact]
    public async Task TeamDailyReportReachesTheRelayOnceAtItsTime()
    {
        await SignInAsAdministratorAsync();
        var admin = (await Get<IUserDatabase>().GetAllUsersAsync(CancellationToken.None)).Single();
        // Makes the administrator the team's only member, so every figure in the report belongs to
        // that one user.
        var team = await Get<TeamDatabase>().SaveAsync(new Team { Name = "Support", Members = [new(admin.UserId)] }, CancellationToken.None);
        // Uploads editor activity of 09:00–17:00 (8 h) on the day before the report day and
        // 09:00–12:00 (3 h) on the report day.
        await UploadAsync(JsonSerializer.Serialize(new
        {
            schemaName = "CyveTor/Applications",
            environment = new { environmentId = "desktop-1" },
            groups = new[] { new { id = "g1", displayName = "Editor", displayKey = "editor.exe" } },
            activities = new[] { ("2026-03-12T09:00:00", "2026-03-12T17:00:00"), ("2026-03-13T09:00:00", "2026-03-13T12:00:00") }
                .Select(a => new { displayName = "report.docx", groupId = "g1", startTime = a.Item1, endTime = a.Item2 }),
        }));
        // Marks editor.exe as productive and as category 1, so all the uploaded time is productive
        // and in Writing. The using block disposes the updater after the commit.
        using (var assignments = await Get<AssignmentUpdaterFactory>().CreateAsync(CancellationToken.None))
        {
            assignments.Add(new Assignment("a1", -1, "editor.exe", Productivity: ProductivityType.Productive));
            assignments.Add(new Assignment("a2", -1, "editor.exe", CategoryId: 1));
            await assignments.CommitAsync(CancellationToken.None);
        }
        await Get<CategoryDatabase>().SaveAsync(new CategoryModel(1, "Writing"), CancellationToken.None);
        // A full-day leave over two days later than the report day; the report's upcoming-leave
        // row is expected to show it.
        await Get<LeaveDatabase>().SaveAsync(Leave.CreateNew(admin.UserId, 1, new(2026, 3, 16), new(2026, 3, 17), LeaveApprovalStatus.ApprovalNotRequired,
            DayFractionType.FullDay, null), CancellationToken.None);
        // On leave today too: the later leave is still reported.
        await Get<LeaveDatabase>().SaveAsync(Leave.CreateNew(admin.UserId, 1, new(2026, 3, 13), new(2026, 3, 13), LeaveApprovalStatus.ApprovalNotRequired,
            DayFractionType.HalfDay, null), CancellationToken.None);
        // Enables mailing in UTC with 8 expected work hours. A single report is configured for the
        // team, sent to the administrator at 17:00.
        await StartRelayAsync(("mailing.enabled", true), ("general.timeZoneId", "UTC"),
            ("workTime.expectedWorkHours", new WorkTimeExpectedWorkHours(true, 8)),
            ("emailReporting.reports", new[] { new EmailReportSettings(1, team.TeamId, [admin.UserId], true, false, false, false, new TimeSpan(17, 0, 0),
                new DateTime(2026, 3, 13, 8, 0, 0)) }));

        // Runs the report sender in its own scope with a chosen UTC "now", so the schedule can be
        // tested without waiting for real time.
        Task SendAsync(DateTime utcNow) => Get<IScopedTaskRunner>().ExecuteAsync<ReportsEmailSender>(a => a.SendMailsAsync(utcNow, CancellationToken.None));
        // At 16:45 the 17:00 time has not come yet, so nothing is sent.
        await SendAsync(new DateTime(2026, 3, 13, 16, 45, 20));
        Assert.Empty(await MailsToAsync("admin@example.com"));
        await SendAsync(new DateTime(2026, 3, 13, 17, 0, 20));
        // The 17:00:20 run sends the report, and the 17:15:20 run must not send it again; Single
        // below proves there was only one mail.
        await SendAsync(new DateTime(2026, 3, 13, 17, 15, 20));

        var mail = (await MailsToAsync("admin@example.com")).Single();
        Assert.Equal("Daily report of Support, 2026-03-13", mail.GetProperty("subject").GetString());
        var content = Content(mail);
        // Work time is 3:00 on the report day against 8:00 on the day before. The Admin row shows
        // 3:00 worked against 4:00 expected (the 8 h halved by the half-day leave), giving -1:00.
        // The leave range is formatted with the current culture's long date pattern "D", as the
        // server formats it.
        foreach (var figure in new[] { "<td>Work time</td><td>3:00</td><td>8:00</td>", "<td>Productive</td><td>100%</td><td>100%</td>", "<td>Writing</td><td>100%</td>",
                     "<td>Admin</td><td>3:00</td><td>4:00</td><td>-1:00</td>", $"<td>Admin</td><td>{new DateOnly(2026, 3, 16):D} - {new DateOnly(2026, 3, 17):D}</td>" })
            Assert.Contains(figure, content);
        // Also checks that the sender's startup service is registered, which is what runs it
        // outside tests.
        Assert.Contains(Get<IEnumerable<IStartupService>>(), a => a is ReportsEmailSenderStartupService);
    }

    // J55: a daily schedule catches up missed days once, with the latest of them, and waits for
    // the next one; weekly ones fall on their day; a time the clock skips comes an hour later.
    [Fact]
    public void ScheduleGivesTheNextTimeAndCatchesUpOnce()
    {
        // In March before the summer-time change this zone is UTC+1, so a local time of 17:00 is
        // 16:00 UTC in the expected values.
        var zone = TimeZoneInfo.FindSystemTimeZoneById("Europe/Ljubljana");
        var daily = new Schedule(ScheduleFrequency.Daily, null, null, null, TimeOnlyMinutes.FromTimeSpan(new TimeSpan(17, 0, 0)));
        DateTimeSeconds Next(Schedule schedule, DateTime last, DateTime now) => schedule.GetNextScheduledUtcTime(last, now, zone);

        // The last send was days ago and the time is 16:05 UTC, so the missed days collapse into
        // one: the latest due time, 16:00 UTC that same day.
        Assert.Equal(new DateTime(2026, 3, 13, 16, 0, 0), Next(daily, new DateTime(2026, 3, 9, 16, 0, 0), new DateTime(2026, 3, 13, 16, 5, 0)).DateTime);
        // The last send was the previous day and it is 15:00 UTC now, so the next time is 16:00
        // UTC later that day.
        Assert.Equal(new DateTime(2026, 3, 13, 16, 0, 0), Next(daily, new DateTime(2026, 3, 12, 16, 0, 0), new DateTime(2026, 3, 13, 15, 0, 0)).DateTime);
        var weekly = daily with { Frequency = ScheduleFrequency.Weekly, DaysOfWeek = [DayOfWeek.Monday] };
        // Weekly on Monday: from a Tuesday, the next time is the following Monday at 16:00 UTC.
        Assert.Equal(new DateTime(2026, 3, 16, 16, 0, 0), Next(weekly, new DateTime(2026, 3, 10, 0, 0, 0), new DateTime(2026, 3, 10, 0, 0, 0)).DateTime);
        var atTwo = daily with { TimeOfDay = TimeOnlyMinutes.FromTimeSpan(new TimeSpan(2, 30, 0)) };
        // On the night the clocks jump from 02:00 to 03:00, local 02:30 does not exist. The
        // schedule uses 03:30 summer time, which is 01:30 UTC.
        Assert.Equal(new DateTime(2026, 3, 29, 1, 30, 0), Next(atTwo, new DateTime(2026, 3, 28, 12, 0, 0), new DateTime(2026, 3, 28, 12, 0, 0)).DateTime);
    }
}
