/*
 * Holds one report's scheduling state: the last due and last sent UTC times for each of four
 * periods, keyed by an Id and an optional personal recipient.
 */
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.Timesheets.EmailReports;

/// <summary>
/// When a report was last due and last sent, per period ("emailReporting.stateReports").
/// </summary>
public sealed record EmailReportStateSettings(int Id, int? PersonalReportRecipientId,
    DateTimeSeconds? DailyLastScheduledUtcTime, DateTimeSeconds? DailyLastSentUtcTime,
    DateTimeSeconds? WeeklyLastScheduledUtcTime, DateTimeSeconds? WeeklyLastSentUtcTime,
    DateTimeSeconds? MonthlyLastScheduledUtcTime, DateTimeSeconds? MonthlyLastSentUtcTime,
    DateTimeSeconds? YearlyLastScheduledUtcTime, DateTimeSeconds? YearlyLastSentUtcTime)
{
    public EmailReportStateKey GetStateKey() => new(Id, PersonalReportRecipientId);

    /// <summary>
    /// Matches when the key built from Id and PersonalReportRecipientId equals the given one under
    /// EmailReportStateKey's == operator.
    /// </summary>
    public bool IsMatch(EmailReportStateKey key) => GetStateKey() == key;
}
