/*
 * Produces auto-tag activities for one auto-tag timeline. It first checks the schema and builds
 * client settings, falling back to defaults where settings are missing. It then gathers the
 * owner's other timelines and resolves which of them the settings depend on. It reads each
 * dependent timeline's activities one after another, and looks up device names through the
 * environment database. Finally it runs an AutoTagService over those activities and stamps every
 * result with the requested timeline.
 */
using Oblatix.CyveTor.Shared.AutoTags;
using Oblatix.CyveTor.Shared.AutoTags.AutoTagFactory;
using Oblatix.CyveTor.Shared.AutoTags.AutoTagFactory.Helpers;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.CyveTorGrammar.QueryEvaluation;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;

namespace Oblatix.CyveTor.Server.Reporting.Activities;

public class AutoTagActivityReader
{
    private readonly ITimelineService _timelineService;
    private readonly IQueryEvaluationService _queryEvaluationService;
    private readonly AutoTagDependedTimelineActivityReader _activityReader;

    private readonly TimelineEnvironmentDatabase _timelineEnvironmentDatabase;

    public AutoTagActivityReader(
        ITimelineService timelineService,
        IQueryEvaluationService queryEvaluationService,
        AutoTagDependedTimelineActivityReader activityReader,
        TimelineEnvironmentDatabase timelineEnvironmentDatabase)
    {
        _timelineService = timelineService;
        _queryEvaluationService = queryEvaluationService;
        _activityReader = activityReader;
        _timelineEnvironmentDatabase = timelineEnvironmentDatabase;
    }

    public async Task<ActivityReportActivity[]> GetActivitiesAsync(
        Timeline timeline,
        DateTimeSeconds fromTime,
        DateTimeSeconds toTime,
        string? cacheId,
        CancellationToken cancellationToken = default)
    {
        // Only the schema type names are compared, with ordinary case-sensitive equality.
        if (timeline.Schema.Type.Name != ChangeLogSchemas.AutoTag.Type.Name)
        {
            throw new ArgumentException($"Timeline {timeline.TimelineKey} is not of type {ChangeLogSchemas.AutoTag.Type.Name}");
        }

        var autoTagSettings = timeline.GetAutoTagSettings() ?? AutoTagSettings.Default;
        var privateSettings = timeline.GetAutoTagPrivateSettings() ?? AutoTagPrivateSettings.Default;
        // The service options are built with false, the same for every call.
        var clientSettings = new ClientAutoTagSettings(
            autoTagSettings,
            privateSettings,
            new AutoTagServiceOptions(false));

        var allTimelines = await _timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false);

        // The requested timeline is left out, so only the owner's other timelines can be resolved
        // below. ToDictionary throws if two of those timelines share a key.
        var otherTimelineFromSameOwnerByTimelineKey = allTimelines
            .Where(t => t.TimelineKey != timeline.TimelineKey && t.OwnerId == timeline.OwnerId)
            .ToDictionary(t => t.TimelineKey);

        // If several tag timelines exist, the first one found wins. If there are none, the key is
        // null and is passed on as null.
        var tagTimelineKey = otherTimelineFromSameOwnerByTimelineKey.Values
            .FirstOrDefault(t => t.Schema.Type.Name == "CyveTor/Tags")
            ?.TimelineKey;

        Dictionary<AutoTagRuleTimeline, string[]> timelineKeysByRuleTimeline = new();

        // Matching compares schema names case-insensitively, and each rule timeline's result is
        // stored in the dictionary above. The same function is also given to AutoTagService, so it
        // shares those stored arrays.
        string[] GetMatchingTimelineKeys(AutoTagRuleTimeline ruleTimeline)
        {
            if (!timelineKeysByRuleTimeline.TryGetValue(ruleTimeline, out var timelineKeys))
            {
                timelineKeys = otherTimelineFromSameOwnerByTimelineKey.Values
                    .Where(t => t.Schema.Type.Name.EqualsIgnoringCase(ruleTimeline.SchemaName))
                    .Select(t => t.TimelineKey)
                    .ToArray();

                timelineKeysByRuleTimeline.Add(ruleTimeline, timelineKeys);
            }
            return timelineKeys;
        }

        // Each returned key is resolved through the owner-timeline dictionary, which throws for
        // any key outside it. Timelines with a null Source sort first, and because OrderBy is
        // stable, the rest keep the order they were returned in.
        var dependentTimelineKeys = clientSettings.GetDependentTimelineKeys(
                otherTimelineFromSameOwnerByTimelineKey.Keys.ToHashSet(),
                tagTimelineKey,
                GetMatchingTimelineKeys)
            .Select(tk => otherTimelineFromSameOwnerByTimelineKey[tk])
            .OrderBy(dt => dt.Source == null ? 0 : 1)
            .ToArray();

        var sourceActivitiesByTimelineKey = new Dictionary<string, IAutoTagSourceActivity[]>();

        // Reads run sequentially in the sorted order. Add throws if the same timeline key appears
        // twice.
        foreach (var dependentTimeline in dependentTimelineKeys)
        {
            var items = await _activityReader
                .GetActivitiesAsync(dependentTimeline, fromTime, toTime, cacheId, cancellationToken)
                .ToArrayAsync(cancellationToken)
                .ConfigureAwait(false);

            sourceActivitiesByTimelineKey.Add(dependentTimeline.TimelineKey, items);
        }

        var timelineEnvironments = await _timelineEnvironmentDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
        // ToDictionary throws if two environments share an EnvironmentId.
        var environmentByEnvironmentId = timelineEnvironments.ToDictionary(e => e.Environment.EnvironmentId, e => e);

        // For a timeline whose environment id is not found, GetValueOrDefault passes null to
        // GetDeviceDisplayName.
        var deviceDisplayNameByTimelineKey = otherTimelineFromSameOwnerByTimelineKey.ToDictionary(
            t => t.Key,
            t => t.Value.GetDeviceDisplayName(environmentByEnvironmentId.GetValueOrDefault(t.Value.EnvironmentId)));

        // The device-name lookup returns null for keys outside this owner's other timelines; the
        // activities get the timeline read.
        var autoTagService = new AutoTagService(
            clientSettings,
            _queryEvaluationService,
            GetMatchingTimelineKeys,
            tk => deviceDisplayNameByTimelineKey.GetValueOrDefault(tk));

        // The with expression copies each activity with Timeline replaced, and ToArray runs the
        // whole sequence before returning.
        return autoTagService
            .GetActivities(sourceActivitiesByTimelineKey, tagTimelineKey)
            .Select(a => a with { Timeline = timeline })
            .ToArray();
    }

}
