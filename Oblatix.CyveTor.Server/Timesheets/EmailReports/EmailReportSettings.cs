using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.Timesheets.EmailReports;

/// <summary>
/// A scheduled e-mail report ("emailReporting.reports"): the team's report, mailed to the
/// recipients (user ids) at the time of day (settings time zone) of each period selected.
/// </summary>
public sealed record EmailReportSettings(int Id, int? TeamId, int[]? RecipientIds, bool IsDailySelected, bool IsWeeklySelected,
    bool IsMonthlySelected, bool IsYearlySelected, TimeSpan TimeOfDay, DateTimeSeconds UpdatedUtcTime)
{
    /// <summary>
    /// The report is the same for every recipient, so it keeps one state.
    /// </summary>
    public EmailReportStateKey[] GetStateKeys() => [new(Id, null)];

    /// <summary>
    /// The e-mail addresses of the recipients that have one.
    /// </summary>
    public IEnumerable<string> GetRecipients(Dictionary<int, string> emailsByUserId)
        => (RecipientIds ?? []).Where(emailsByUserId.ContainsKey).Select(a => emailsByUserId[a]);
}
