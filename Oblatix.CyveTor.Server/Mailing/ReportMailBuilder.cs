/*
 * Assembles the team daily report mail model. It checks the period and team, then loads the team
 * members' day summaries, names and granted leaves. It totals their active application and
 * document time by productivity and by category. Everything goes to the team daily report, whose
 * comparison, categories, summary and top users fill the model. A personal recipient narrows all
 * of this to that one member.
 */
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.LeaveOfAbsence.LeaveRequests;
using Oblatix.CyveTor.Server.Mailing.SummaryReportMail.Team.Daily;
using Oblatix.CyveTor.Server.Mailing.SummaryReportMail.Team.Daily.Report;
using Oblatix.CyveTor.Server.ProductivityAndCategories;
using Oblatix.CyveTor.Server.ProductivityAndCategories.AutomaticCategoryAssignment;
using Oblatix.CyveTor.Server.ProductivityAndCategories.Reports;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;
using Oblatix.CyveTor.Server.Timesheets.EmailReports;
using Oblatix.CyveTor.Server.TranslationServices;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.ProductivityAndCategories.Settings;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport.ActivityReader;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Mailing;

/// <summary>
/// The content of a scheduled report's mail: the team daily report of the report's team (its
/// members' days, leaves, and the productivity and categories of their applications and web
/// sites). Other periods make no mail.
/// </summary>
public class ReportMailBuilder(DayWorkSummaryReader dayWorkSummaryReader, TeamDatabase teamDatabase, IUserDatabase userDatabase, LeaveDatabase leaveDatabase,
    ITimelineService timelineService, IActivityReader activityReader, AssignmentUpdaterFactory assignmentUpdaterFactory, CategoryDatabase categoryDatabase,
    TranslationCache translationCache, GlobalAppSettings appSettings)
{
    /// <summary>
    /// Null when there is no mail: not a daily period, or no such team.
    /// </summary>
    public async Task<TeamDailyReportMailModel?> BuildAsync(DateOnly today, EmailReportSettings settings, int? personalRecipientId, MailReportPeriod period,
        bool isPreview, CancellationToken cancellationToken)
    {
        // The checks short-circuit, so the team is looked up only for a daily period with a team
        // id.
        if (period != MailReportPeriod.Daily || settings.TeamId is not { } teamId
            || await teamDatabase.GetAsync(teamId, cancellationToken).ConfigureAwait(false) is not { } team)
            return null;
        var snapshot = appSettings.GetSnapshot();
        // With a personal recipient only that member remains; a recipient who is not a member
        // leaves an empty set.
        var userIds = team.Members.Select(a => a.UserId).Where(a => personalRecipientId == null || a == personalRecipientId).ToHashSet();
        // The week before, for the previous work day, and the month after, for the leaves coming.
        var summaries = await dayWorkSummaryReader.GetAsync(DayWorkSummaryQuery.GroupByUser(today.AddDays(-7), today.AddDays(31), null)
            with { Filter = a => userIds.Contains(a.OwnerId) }, cancellationToken).ConfigureAwait(false);
        // The previous work day comes from the first user's days: the last one before today that
        // is an extra work day or is neither a weekend nor work-free. It is null when there is no
        // user or no such day in the week read.
        var previousWorkDay = summaries.Values.FirstOrDefault()?.Where(a => a.Date < today && (a.AdditionalWorkDay != null || !a.IsWeekend && !a.IsWorkFreeDay))
            .Select(a => (DateOnly?)a.Date).LastOrDefault();
        var names = (await userDatabase.GetUsersAsync(cancellationToken, userIds.ToArray()).ConfigureAwait(false)).ToDictionary(a => a.UserId, a => a.DisplayName);
        // Only approved leaves and those needing no approval reach the report; pending ones and
        // delete requests do not.
        var leaves = (await leaveDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false))
            .Where(a => userIds.Contains(a.UserId) && a.ApprovalStatus is LeaveApprovalStatus.Approved or LeaveApprovalStatus.ApprovalNotRequired).ToArray();
        // Activity is read from the previous work day, or from today when there is none, through
        // the end of today.
        var (productivityTimes, categoryTimes) = await GetGroupTimesAsync(userIds, previousWorkDay ?? today, today, cancellationToken).ConfigureAwait(false);
        var categories = await categoryDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
        var translation = await translationCache.GetTranslationAsync(cancellationToken: cancellationToken).ConfigureAwait(false);

        var report = new TeamDailyMailReport(summaries, names, leaves, today, previousWorkDay, translation, [], productivityTimes, categoryTimes,
            categories, categories.Select(a => a.CategoryId).ToArray(), snapshot);
        // The subject replaces [team] with the team name and [date] with today in the configured
        // date format, formatted with the invariant culture.
        var subject = translation.Mapper["emailMessage.teamDailyReportSubject"].Replace("[team]", team.Name)
            .Replace("[date]", today.ToString(snapshot.GetDisplayDateFormat(), System.Globalization.CultureInfo.InvariantCulture));
        return new TeamDailyReportMailModel(subject, today, previousWorkDay, report.GetTeamComparisonDay(), report.GetCategoriesComparison(),
            report.GetTeamReportSummary(), report.GetTop3ProductiveUsers(), translation);
    }

    /// <summary>
    /// The users' active time in their applications and web sites by day, under the productivity
    /// and the category assigned to each (by the tenant or to everyone).
    /// </summary>
    private async Task<(UserHourGroupTime<ProductivityType>[], UserHourGroupTime<int>[])> GetGroupTimesAsync(HashSet<int> userIds, DateOnly from, DateOnly to,
        CancellationToken cancellationToken)
    {
        // Only the members' timelines with the applications or documents schema are read.
        var timelineKeys = (await timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false))
            .Where(a => userIds.Contains(a.OwnerId) && a.Schema?.Type.Name is "CyveTor/Applications" or "CyveTor/Documents").Select(a => a.TimelineKey).ToArray();
        var assignments = await assignmentUpdaterFactory.GetAllAsync(cancellationToken).ConfigureAwait(false);
        // Reads from midnight of the first day to the last tick of the last day; only active
        // entries with a group count, each dated by its start.
        var times = (await activityReader.GetAsync(new GetActivitiesQuery.General(timelineKeys) { From = from.ToDateTime(TimeOnly.MinValue), To = to.ToDateTime(TimeOnly.MaxValue) },
                cancellationToken).ToArrayAsync(cancellationToken).ConfigureAwait(false))
            .Where(a => a.IsActive && a.Group != null)
            .Select(a => (Date: DateOnly.FromDateTime(a.StartTime), UserId: a.Timeline.OwnerId, a.Group!.Key, Time: a.EndTime - a.StartTime))
            .ToArray();

        // Each entry takes the first non-null value among the assignments of its group key for
        // this user or for everyone, in the assignments' order. Entries without such a value are
        // dropped, and the rest are summed per date, user and value.
        UserHourGroupTime<T>[] Sum<T>(Func<Assignment, T?> group) where T : struct => times
            .Select(a => (a.Date, a.UserId, a.Time, Group: assignments.Where(b => b.GroupKey == a.Key && (b.UserId == a.UserId || b.UserId == CategoriesAutomaticAssignmentService.NoTenantUserId)).Select(group).FirstOrDefault(b => b != null)))
            .Where(a => a.Group != null)
            .GroupBy(a => (a.Date, a.UserId, Group: a.Group!.Value))
            .Select(a => new UserHourGroupTime<T>(a.Key.Date, a.Key.UserId, a.Key.Group, a.Sum(b => b.Time)))
            .ToArray();

        // The same entries are totalled twice, once by productivity and once by category id.
        return (Sum(a => a.Productivity), Sum(a => a.CategoryId));
    }
}
