/*
 * Builds day work summaries for a date range, grouped by the query's grouping. It selects the work
 * timelines named by the active-time setting, plus the tag, auto-tag and computer-usage timelines.
 * It reads all of their activities in one query and clips them to the range. It then collects
 * approved leaves overlapping the range, the leave types and the archived users. Everything is
 * handed to DayWorkSummary.CreateGrouped, which makes one summary per date.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Personal.Dashboard;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.LeaveOfAbsence.LeaveRequests;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared.Activities;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Intervals;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport.ActivityReader;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;

/// <summary>
/// Reads the work, tag and computer-usage timelines of a range and makes each group's day work
/// summaries, one for every date of the range.
/// </summary>
public class DayWorkSummaryReader(
    ITimelineService timelineService,
    IActivityReader activityReader,
    IActivityReportDatabase activityReportDatabase,
    GlobalAppSettings appSettings,
    IUserDatabase userDatabase,
    LeaveDatabase leaveDatabase,
    LeaveTypeDatabase leaveTypeDatabase)
{
    public async Task<Dictionary<TGroup, DayWorkSummary[]>> GetAsync<TGroup>(DayWorkSummaryQuery<TGroup> query, CancellationToken cancellationToken) where TGroup : notnull
    {
        var snapshot = appSettings.GetSnapshot();
        // The day start shift moves each date's boundaries, so the range and merges follow the
        // configured start of day.
        var dayStartShift = snapshot.GetDayStartShift();
        var activeTimeSettings = snapshot.GetWorkTimeActiveTime();
        var isWorkSchema = activeTimeSettings.Source.GetTimelineSchemaFilter();
        string[] otherSchemas = [ChangeLogSchemas.Tag.Type.Name, ChangeLogSchemas.AutoTag.Type.Name, ChangeLogSchemas.ComputerUsage.Type.Name];
        // A null filter lets every timeline through; the schema checks still apply.
        var timelines = (await timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false))
            .Where(a => (query.Filter?.Invoke(a) ?? true) && (isWorkSchema(a.Schema.Type.Name) || otherSchemas.Contains(a.Schema.Type.Name)))
            .ToArray();

        // The first date's shifted start and the last date's shifted end bound both the read and
        // the clipping below.
        var from = query.From.StartDateTime(dayStartShift);
        var to = query.To.EndDateTime(dayStartShift);
        // One read covers every selected timeline. The lookup gives an empty list for a timeline
        // without activities.
        var activitiesByTimelineKey = (await activityReader.GetAsync(new GetActivitiesQuery.General(timelines.Select(a => a.TimelineKey).ToArray()) { From = from, To = to }, cancellationToken)
                .ToArrayAsync(cancellationToken).ConfigureAwait(false))
            .ToLookup(a => a.Timeline.TimelineKey);
        // Keyed by publish key. A timeline without a stored summary gets null first and last
        // times.
        var summaries = await activityReportDatabase.GetTimelineActivitySummaries(timelines.Select(a => a.PublishKey).ToArray(), cancellationToken)
            .ToDictionaryAsync(a => a.TimelinePublishKey, null, cancellationToken).ConfigureAwait(false);
        // Idle time counts as neither work nor computer usage; tags count whole.
        var activityTimeTimelines = timelines.Select(t => new ActivityTimeTimeline(t.OwnerId, t.EnvironmentId, t.Schema.Type.Name,
                activitiesByTimelineKey[t.TimelineKey]
                    .Where(a => a.IsActive || t.Schema.Type.Name == ChangeLogSchemas.Tag.Type.Name || t.Schema.Type.Name == ChangeLogSchemas.AutoTag.Type.Name)
                    .Select(a => Interval.Create(a.StartTime > from ? a.StartTime : from, a.EndTime < to ? a.EndTime : to))
                    .Where(a => a.Start < a.End)
                    .ToArray(),
                summaries.GetValueOrDefault(t.PublishKey)?.FirstActivityStartTime,
                summaries.GetValueOrDefault(t.PublishKey)?.LastActivityEndTime))
            .ToArray();

        var ownerIds = timelines.Select(a => a.OwnerId).Distinct().ToArray();
        var leaves = (await leaveDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false))
            .Where(a => ownerIds.Contains(a.UserId) && a.ApprovalStatus is LeaveApprovalStatus.Approved or LeaveApprovalStatus.ApprovalNotRequired && a.From <= query.To && a.To >= query.From)
            .ToArray();
        var leaveTypes = await leaveTypeDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
        // Archived users are passed on by id for CreateGrouped to handle.
        var archivedUserIds = (await userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false))
            .Where(a => a.ActiveStatus == UserActiveStatus.Archived).Select(a => a.UserId).ToHashSet();

        // The shared settings snapshot, leaves and leave types feed the per-user work settings
        // used when making each day.
        return DayWorkSummary.CreateGrouped(new DayWorkSummaryCreateGroupedParameters<TGroup>(
            new WorkSettingsByUserIdParameters(ownerIds, snapshot, leaves, leaveTypes),
            activityTimeTimelines,
            activeTimeSettings,
            archivedUserIds,
            query.From,
            query.To,
            query.Grouping,
            query.HoursOfDay!));
    }
}
