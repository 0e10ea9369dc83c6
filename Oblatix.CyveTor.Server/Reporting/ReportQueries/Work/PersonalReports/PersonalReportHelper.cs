/*
 * Finds a user's next leave from per-day work summaries: later days are sorted, today's ongoing
 * leave and the leave-free days after it are skipped, and the run of consecutive same-type days
 * that follows gives the range.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Personal.Dashboard;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Dashboard;
using Oblatix.CyveTor.Shared.TranslationServices;

namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.Work.PersonalReports;

public static class PersonalReportHelper
{
    /// <summary>
    /// The first leave day after today (past a leave going on today) and the days of the same
    /// leave type following it.
    /// </summary>
    public static PersonalReportLeave GetUpcomingUserLeave(DayWorkSummary[] dayWorkSummaries, DateOnly today, ITranslation translation)
    {
        var days = dayWorkSummaries.Where(a => a.Date > today).OrderBy(a => a.Date).ToArray();
        var todayLeave = dayWorkSummaries.FirstOrDefault(a => a.Date == today)?.LeaveType;
        // With today and tomorrow on leave A, then a free day, then two days of leave B, both
        // skips leave the B days first.
        var skipped = days.SkipWhile(a => todayLeave != null && a.LeaveType?.Id == todayLeave.Id).SkipWhile(a => a.LeaveType == null).ToArray();
        if (skipped.Length == 0)
            return new PersonalReportLeave(null, null, null);
        // Stops at another leave type or at a gap in the dates, since the day at index i must fall
        // i days after the first.
        var leave = skipped.TakeWhile((a, i) => a.LeaveType?.Id == skipped[0].LeaveType!.Id && a.Date == skipped[0].Date.AddDays(i)).ToArray();
        return new PersonalReportLeave(leave[0].Date, leave[^1].Date, LeaveTypeWithTranslatedName.Create(leave[0].LeaveType));
    }
}
