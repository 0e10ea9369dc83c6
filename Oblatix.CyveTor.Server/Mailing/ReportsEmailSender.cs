/*
 * Sends scheduled timesheet report e-mails and records when each one went out. SendMailsAsync
 * checks the mailing switch, then runs the per-tenant work once, or once per user inside that
 * user's context scope when multitenancy is on. For each tenant,
 * GenerateMailMessagesWithMailReportAsync expands every report into its state keys, asks
 * GetPeriods which daily, weekly, monthly and yearly schedules are due, and builds one mail per
 * due period. SendMailsForTenantAsync then sends those mails, folds each send into the stored
 * state list and commits that list through a settings updater. GetPeriods compares against the
 * stored last-scheduled times on the next run, so a due period stays due until its state is
 * committed.
 */
using Oblatix.CyveTor.Server.Mailing.Settings;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Timesheets.EmailReports;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.TimeProviders;
using Oblatix.CyveTor.Shared.Users;
using Microsoft.Extensions.Logging;
using System.Net.Mail;

namespace Oblatix.CyveTor.Server.Mailing;

public class ReportsEmailSender(
    IMailSender mailSender,
    GlobalAppSettings appSettings,
    IUserDatabase userDatabase,
    IMultitenancySettings multitenancySettings,
    ILogger<ReportsEmailSender> logger,
    ITenantAccessor tenantAccessor,
    UserContextFactory userContextFactory,
    MailGenerator mailGenerator,
    IUserContextScopeFactory userContextScopeFactory,
    ReportMailBuilder reportMailBuilder) {
    /// <summary>
    /// With multitenancy, every user returned by the user database is handled as a tenant, and its
    /// context scope is disposed before the next tenant starts.
    /// </summary>
    public async Task SendMailsAsync(DateTimeSeconds utcNow, CancellationToken cancellationToken) {
        if (appSettings.GetSnapshot().GetMailingEnabled() == false) {
            return;
        }

        if (multitenancySettings.Enabled) {
            var tenants = await userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false);
            foreach (var tenant in tenants) {
                var tenantUserContext = await userContextFactory.CreateAsync(tenant, cancellationToken).ConfigureAwait(false);
                using (userContextScopeFactory.Create(tenantUserContext)) {
                    await SendMailsForTenantAsync(utcNow, cancellationToken).ConfigureAwait(false);
                }
            }
        } else {
            await SendMailsForTenantAsync(utcNow, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Any exception in this method is caught by the outer handler and logged, so one failing
    /// tenant does not stop the loop in SendMailsAsync, but nothing is committed for that tenant.
    /// </summary>
    private async Task SendMailsForTenantAsync(DateTimeSeconds utcNow, CancellationToken cancellationToken) {
        try {
            var settings = appSettings.GetSnapshot();
            // The state array is read once and then replaced in the loop below, so later
            // iterations see earlier updates.
            var states = settings.GetEmailReportingStateReports(settings.GetTimeZoneInfoOrLocal());

            var messagesWithReport = await GenerateMailMessagesWithMailReportAsync(utcNow, cancellationToken).ConfigureAwait(false);

            foreach (var messageWithReport in messagesWithReport) {
                try {
                    await mailSender.SendAsync(messageWithReport.Mail, cancellationToken: cancellationToken).ConfigureAwait(false);
                }
                catch (MailSendException e) {
                    logger.LogError(e, $"Error sending mail for tenant '{tenantAccessor.Tenant.UserId}'.");
                    if (e.SuccessfullySentTo.Any() == false) {
                        continue;
                    }
                }

                // When no stored state matches, a blank one is made with only the id and personal
                // recipient id, and its eight other values are null.
                var updatedState = states.SingleOrDefault(a => a.IsMatch(messageWithReport.EmailReportToSend.StateKey))
                                   ?? new EmailReportStateSettings(
                                       messageWithReport.EmailReportToSend.StateKey.Id,
                                       messageWithReport.EmailReportToSend.StateKey.PersonalReportRecipientId,
                                       null, null, null, null, null, null, null, null
                                   );

                // The period's scheduled time is stored rather than the send time, so the next
                // schedule calculation starts from the slot that was served.
                updatedState = SetMailReportSettingLastSavedDate(updatedState, messageWithReport.ReportPeriod, utcNow);

                // This replaces any entry with the same key and keeps the list sorted by Id. When
                // both the daily and weekly periods of one key are due, the second message finds
                // the state already updated by the first, so both timestamps are kept.
                states = states.Where(a => !a.IsMatch(updatedState.GetStateKey())).Append(updatedState).OrderBy(a => a.Id).ToArray();
            }

            // Save

            var updater = multitenancySettings.Enabled
                ? await appSettings.GetUpdaterAsync(CancellationToken.None).ConfigureAwait(false)
                : await appSettings.GetUpdaterForGlobalScopeAsync(cancellationToken).ConfigureAwait(false);
            // Tenant scope is used when multitenancy is on, and global scope otherwise.
            using (updater) {
                // The whole array is written, including states of reports that sent nothing this
                // run.
                updater.SetEmailReportingStateReports(states.ToArray(), settings.GetTimeZoneInfoOrLocal());
                await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
            }
        }
        catch (Exception e) {
            logger.LogError(e, $"Error sending mails for tenant '{tenantAccessor.Tenant.UserId}'.");
        }
    }

    /// <summary>
    /// A period whose view model comes back null yields no message, so its state is not advanced
    /// and it is checked again next run.
    /// </summary>
    private async Task<MailMessagesWithMailReport[]> GenerateMailMessagesWithMailReportAsync(DateTimeSeconds utcNow, CancellationToken cancellationToken) {
        var messagesWithReport = new List<MailMessagesWithMailReport>();

        var settings = appSettings.GetSnapshot();
        var firstDayOfWeek = settings.GetGeneralFirstDayOfWeek();

        var reports = settings.GetEmailReportingReports();
        var states = settings.GetEmailReportingStateReports(settings.GetTimeZoneInfoOrLocal());
        var fromAddress = settings.GetFromMailAddress();
        var timeZone = settings.GetTimeZoneInfoOrLocal();

        // Maps recipient user ids to e-mail addresses (a CyveTor user's is its username); users
        // without an address are dropped, so recipients who lack one are not in the map.
        var usersMap = (await userDatabase.GetUsersAsync(
            cancellationToken,
            reports.Where(
                a => a.RecipientIds != null
            ).SelectMany(
                a => a.RecipientIds.MustNotBeNull("e.RecipientIds")
            ).Distinct().ToArray()
        ).ConfigureAwait(false)).Select(a => a.UserType == "CyveTor" ? a with { Email = a.Username } : a).Where(a => string.IsNullOrEmpty(a.Email) == false).ToDictionary(a => a.UserId, a => a.Email.MustNotBeNull("u.Email"));

        // Each state key of a report is scheduled against its own stored state. SingleOrDefault
        // throws if two stored states match one key.
        foreach (var emailReportToSend in GetAllReportsToSend(reports)) {
            var periods = GetPeriods(emailReportToSend.Settings, states.SingleOrDefault(a => a.IsMatch(emailReportToSend.StateKey)), utcNow, timeZone, firstDayOfWeek);
            foreach (var period in periods) {
                // The report date is today in the configured time zone, not in UTC. For example,
                // 23:30 UTC in a UTC+2 zone gives the next calendar day.
                var viewModel = await reportMailBuilder.BuildAsync(
                    DateOnly.FromDateTime(TimeZoneInfo.ConvertTimeFromUtc(utcNow, timeZone)),
                    emailReportToSend.Settings,
                    emailReportToSend.StateKey.PersonalReportRecipientId,
                    period.Period,
                    isPreview: false,
                    cancellationToken
                );

                if (viewModel != null) {
                    // Recipients missing from usersMap have no address and so get no mail.
                    var mail = mailGenerator.GenerateMailMessages(
                        fromAddress,
                        emailReportToSend.Settings.GetRecipients(usersMap).ToArray(),
                        viewModel
                    );

                    messagesWithReport.Add(new MailMessagesWithMailReport(mail, emailReportToSend, period));
                }
            }
        }

        return messagesWithReport.ToArray();
    }

    /// <summary>
    /// Yields one entry per report and state key pair, so a report with no state keys sends
    /// nothing.
    /// </summary>
    private static IEnumerable<EmailReportToSend> GetAllReportsToSend(EmailReportSettings[] reports) {
        return reports.SelectMany(
            e => e.GetStateKeys(),
            (e, c) => new EmailReportToSend(e, c)
        );
    }

    /// <summary>
    /// Any period other than the four handled here throws, which aborts the tenant's save through
    /// the outer handler.
    /// </summary>
    private EmailReportStateSettings SetMailReportSettingLastSavedDate(EmailReportStateSettings updatedState, ReportPeriod reportPeriod, DateTime utcNow) {
        var periodNextScheduledUtcTime = (DateTimeSeconds)reportPeriod.NextScheduledUtcTime;
        var utcNowSeconds = (DateTimeSeconds)utcNow;
        return reportPeriod.Period switch {
            MailReportPeriod.Daily => updatedState with {
                DailyLastScheduledUtcTime = periodNextScheduledUtcTime,
                DailyLastSentUtcTime = utcNowSeconds
            },
            MailReportPeriod.Weekly => updatedState with {
                WeeklyLastScheduledUtcTime = periodNextScheduledUtcTime,
                WeeklyLastSentUtcTime = utcNowSeconds
            },
            MailReportPeriod.Monthly => updatedState with {
                MonthlyLastScheduledUtcTime = periodNextScheduledUtcTime,
                MonthlyLastSentUtcTime = utcNowSeconds
            },
            MailReportPeriod.Annual => updatedState with {
                YearlyLastScheduledUtcTime = periodNextScheduledUtcTime,
                YearlyLastSentUtcTime = utcNowSeconds
            },
            _ => throw new ArgumentException("Invalid value: " + reportPeriod.Period, nameof(reportPeriod.Period))
        };
    }

    /// <summary>
    /// For each selected frequency, a schedule time is computed from the last scheduled time, or
    /// from the settings' update time when there is no state. The period is due only when that time
    /// is strictly before utcNow. A slot at 08:00 with utcNow at 09:00 is due, but not when utcNow
    /// is exactly 08:00. At most one period per frequency is returned per call.
    /// </summary>
    private ReportPeriod[] GetPeriods(EmailReportSettings settings, EmailReportStateSettings stateForComparison, DateTimeSeconds utcNow, TimeZoneInfo timeZone, DayOfWeek firstDayOfWeek) {
        var periods = new List<ReportPeriod>();
        if (settings.IsDailySelected) {
            var daily = new Schedule(
                ScheduleFrequency.Daily,
                null,
                null,
                null,
                TimeOnlyMinutes.FromTimeSpan(settings.TimeOfDay)
            );
            var utcTime = daily.GetNextScheduledUtcTime(stateForComparison?.DailyLastScheduledUtcTime ?? settings.UpdatedUtcTime, utcNow, timeZone);
            if (utcTime < utcNow) {
                periods.Add(new ReportPeriod(MailReportPeriod.Daily, utcTime));
            }
        }

        if (settings.IsWeeklySelected) {
            // The weekly schedule is tied to the general first-day-of-week setting.
            var weekly = new Schedule(
                ScheduleFrequency.Weekly,
                null,
                null,
                new HashSet<DayOfWeek> { firstDayOfWeek },
                TimeOnlyMinutes.FromTimeSpan(settings.TimeOfDay)
            );
            var utcTime = weekly.GetNextScheduledUtcTime(stateForComparison?.WeeklyLastScheduledUtcTime ?? settings.UpdatedUtcTime, utcNow, timeZone);
            if (utcTime < utcNow) {
                periods.Add(new ReportPeriod(MailReportPeriod.Weekly, utcTime));
            }
        }

        if (settings.IsMonthlySelected) {
            // Monthly and yearly use the same time of day as daily, and they differ only in the
            // numeric schedule arguments passed here.
            var monthly = new Schedule(
                ScheduleFrequency.Monthly,
                null,
                1,
                null,
                TimeOnlyMinutes.FromTimeSpan(settings.TimeOfDay)
            );
            var utcTime = monthly.GetNextScheduledUtcTime(stateForComparison?.MonthlyLastScheduledUtcTime ?? settings.UpdatedUtcTime, utcNow, timeZone);
            if (utcTime < utcNow) {
                periods.Add(new ReportPeriod(MailReportPeriod.Monthly, utcTime));
            }
        }

        if (settings.IsYearlySelected) {
            var yearly = new Schedule(
                ScheduleFrequency.Yearly,
                1,
                1,
                null,
                TimeOnlyMinutes.FromTimeSpan(settings.TimeOfDay)
            );
            var utcTime = yearly.GetNextScheduledUtcTime(stateForComparison?.YearlyLastScheduledUtcTime ?? settings.UpdatedUtcTime, utcNow, timeZone);
            if (utcTime < utcNow) {
                periods.Add(new ReportPeriod(MailReportPeriod.Annual, utcTime));
            }
        }

        return periods.ToArray();
    }
}
