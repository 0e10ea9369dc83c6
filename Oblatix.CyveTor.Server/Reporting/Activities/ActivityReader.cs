/*
 * Reads activities for the requested timeline keys. Auto-tag timelines are computed by the
 * auto-tag reader on every read. Every other timeline's change log is turned into activities
 * through a caching reader, keyed by the timeline's last sequence, so a timeline is reparsed only
 * after it changes. The activities of one timeline come out ordered by start time.
 */
using System.Runtime.CompilerServices;
using Oblatix.CyveTor.Shared.Reporting;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport.ActivityReader;
using Oblatix.CyveTor.Shared.Tags;
using Oblatix.CyveTor.Shared.Tags.Labels;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;

namespace Oblatix.CyveTor.Server.Reporting.Activities;

/// <summary>
/// Reads the activities from the timelines' change logs, each timeline's range once per change of
/// the timeline: the last sequence refreshes the cache. An auto-tag timeline's activities are
/// computed from the owner's other timelines at each read.
/// </summary>
public class ActivityReader : IActivityReader
{
    private readonly ITimelineService _timelineService;
    /// <summary>
    /// Loads through ReadAsync. The version string passed with each call decides whether a cached
    /// result is reused.
    /// </summary>
    private readonly ActivityReaderWithCaching<ActivityReportActivity[]> _reader;
    /// <summary>
    /// Lazy, so the auto-tag reader is resolved only when an auto-tag timeline is read.
    /// </summary>
    private readonly Lazy<AutoTagActivityReader> _autoTagActivityReader;

    public ActivityReader(ITimelineService timelineService, Lazy<AutoTagActivityReader> autoTagActivityReader)
    {
        _timelineService = timelineService;
        _autoTagActivityReader = autoTagActivityReader;
        _reader = new ActivityReaderWithCaching<ActivityReportActivity[]>(ReadAsync);
    }

    public async IAsyncEnumerable<ActivityReportActivity> GetAsync(GetActivitiesQuery query, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var general = (GetActivitiesQuery.General)query;
        // Keys matching no known timeline are ignored. Timelines come in the timeline service's
        // order, not the query's.
        var timelines = (await _timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false)).Where(a => general.TimelineKeys.Contains(a.TimelineKey));
        foreach (var timeline in timelines)
        foreach (var activity in timeline.Schema?.Type.Name == ChangeLogSchemas.AutoTag.Type.Name
                     ? await _autoTagActivityReader.Value.GetActivitiesAsync(timeline, general.From ?? DateTimeSeconds.MinValue, general.To ?? DateTimeSeconds.MaxValue, null, cancellationToken).ConfigureAwait(false)
                     : await _reader.GetActivitiesAsync(timeline, general.From ?? DateTimeSeconds.MinValue, general.To ?? DateTimeSeconds.MaxValue,
                     timeline.LastSequence.ToString(), cancellationToken).ConfigureAwait(false))
            yield return activity;
    }

    private async Task<ActivityReportActivity[]> ReadAsync(Timeline timeline, DateTimeSeconds from, DateTimeSeconds to, CancellationToken cancellationToken)
    {
        // Reads the whole change log. Groups and group lists are resolved by entity id before the
        // activities that refer to them.
        var changeLog = await _timelineService.GetChangeLogAsync(timeline.TimelineKey, cancellationToken).ConfigureAwait(false);
        var groupType = GetGroupType(timeline.Schema?.Type.Name);
        var groups = changeLog.GetEntities(EntityTypes.Group).ToDictionary(a => a.EntityId, a => CreateGroup(a.Values!, a.EntityId, groupType));
        var groupLists = changeLog.GetEntities(EntityTypes.GroupList).ToDictionary(a => a.EntityId, a =>
        {
            // Group ids with no group entity are dropped, so a list may hold fewer groups than it
            // names.
            var listGroups = (a.Values!.Get<int[]>("groupIds") ?? []).Where(groups.ContainsKey).Select(id => groups[id]).ToArray();
            return new ReportGroupList(a.EntityId, TagUtil.GetDisplayName(listGroups.Select(g => g.Key)), a.Values.Get<string>("color"), listGroups, groupType);
        });

        // An activity of no length at the range's start belongs to the range.
        return changeLog.GetEntities(EntityTypes.Activity)
            .Select(a => (a.EntityId, Values: a.Values!, Interval: a.Values!.Get<ActivityTimeInterval>(ActivityTimeInterval.FieldName)!))
            .Where(a => a.Interval.Start < to && (a.Interval.End > from || a.Interval.Start >= from))
            .Select(a =>
            {
                // A missing list id becomes 0 and looks up list 0; a null result means no list.
                var groupList = groupLists.GetValueOrDefault(a.Values.Get<int?>("groupListId") ?? 0);
                // An activity without a name takes its group list's key as the name.
                return new ActivityReportActivity(a.EntityId, timeline, a.Values.Get<string>("name") ?? groupList?.Key, a.Interval.Start, a.Interval.End)
                {
                    Group = groups.GetValueOrDefault(a.Values.Get<int?>("groupId") ?? 0),
                    GroupList = groupList,
                    IsBillable = groupList?.Groups.Any(g => g.IsBillable),
                    Notes = a.Values.Get<string>("notes"),
                    IsActive = a.Values.Get<bool?>("isActive") ?? true,
                };
            })
            .OrderBy(a => a.StartTime).ToArray();
    }

    private static ReportGroup CreateGroup(EntityValues values, int groupId, ReportGroupType groupType)
    {
        // The key falls back to the name and then to the id: a group with neither and id 7 gets
        // the key "7".
        var key = values.Get<string>("key") ?? values.Get<string>("name") ?? groupId.ToString();
        return new ReportGroup(key, values.Get<string>("name"), values.Get<string>("color") ?? TagUtil.DefaultColor, values.Get<bool>("skipColor"), values.Get<string>("icon16"), groupType)
        {
            IsBillable = key == TagLabels.Billable
        };
    }

    private static ReportGroupType GetGroupType(string? schemaName) => ReportGroupTypeMap.GetGroupType(schemaName, null, null);
}
