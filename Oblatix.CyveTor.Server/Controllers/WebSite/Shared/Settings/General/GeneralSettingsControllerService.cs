/*
 * Gathers what GeneralSettings needs beyond stored settings: the timelines visible to the current
 * user, whether any data can be shown, and the names of enabled feature flags, and then builds the
 * model. It also builds the time zone list, a translated system default entry followed by the
 * system time zones.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.General.Models;
using Oblatix.CyveTor.Server.Timelines;
using Oblatix.CyveTor.Server.TranslationServices;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.AppSettings.GlobalSettingsExtensions;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.TimeZones;
using Oblatix.CyveTor.Shared.Users;
using IGlobalAppSettingsSnapshot = Oblatix.CyveTor.Shared.AppSettings.IGlobalAppSettingsSnapshot;
using Microsoft.FeatureManagement;
using IFeatureManager = Microsoft.FeatureManagement.IFeatureManager;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.Settings.General;

public class GeneralSettingsControllerService
{
    private readonly TimelineServiceHelper _timelineServiceHelper;
    private readonly IMultitenancySettings _multitenancySettings;
    private readonly GlobalAppSettings _appSettings;
    private readonly TranslationCache _translationCache;
    private readonly IFeatureManager _featureManager;
    private readonly IActivityReportDatabase _activityReportDatabase;

    public GeneralSettingsControllerService
    (
        TimelineServiceHelper timelineServiceHelper, 
        IMultitenancySettings multitenancySettings, 
        GlobalAppSettings appSettings,
        TranslationCache translationCache,
        IFeatureManager featureManager,
        IActivityReportDatabase activityReportDatabase
    )
    {
        _timelineServiceHelper = timelineServiceHelper;
        _multitenancySettings = multitenancySettings;
        _appSettings = appSettings;
        _translationCache = translationCache;
        _featureManager = featureManager;
        _activityReportDatabase = activityReportDatabase;
    }

    public async Task<GeneralSettings> CreateGeneralSettingsAsync(ServerUser user,
        CancellationToken cancellationToken)
    {
        var timelines = await _timelineServiceHelper.GetTimelinesVisibleToCurrentUserAsync(cancellationToken);

        var snapshot = _appSettings.GetSnapshot();
        var serverEnvironmentId = snapshot.GetEnvironmentEnvironmentId();

        // A timeline counts as a connected tracker when the user owns it and its environment
        // differs from the server's; an owned timeline in the server's own environment is an own
        // tags timeline. Both can be true at once.
        var isOwnTrackerConnected = timelines.Any(a => a.EnvironmentId != serverEnvironmentId && a.OwnerId == user.UserId);
        var isOwnTagsTimeline = timelines.Any(a => a.EnvironmentId == serverEnvironmentId && a.OwnerId == user.UserId);

        // The || chain short-circuits: activity summaries are queried only when the user has no
        // connected tracker and sees at most one timeline. Example: one visible timeline owned by
        // another user leads to a query on its publish key, and any returned summary makes this
        // true.
        var isAnyDataToShow = isOwnTrackerConnected ||
                              timelines.Length > 1 ||
                              await _activityReportDatabase.GetTimelineActivitySummaries(timelines.Select(a => a.PublishKey).ToArray(), cancellationToken).AnyAsync(cancellationToken)
                                  .ConfigureAwait(false);           // or some user time data available

        // Each feature name is kept only if its flag is enabled at request time, so toggling a
        // flag changes the model and thus the ETag.
        var features = await _featureManager.GetFeatureNamesAsync().Where(async (a, c) => await _featureManager.IsEnabledAsync(a))
            .ToArrayAsync(cancellationToken).ConfigureAwait(false);

        // The settings object is passed rather than the snapshot above; GeneralSettings takes its
        // own snapshot.
        return new GeneralSettings(
            _appSettings,
            isOwnTrackerConnected: isOwnTrackerConnected,
            isOwnTagsTimeline: isOwnTagsTimeline,
            isAnyDataToShow: isAnyDataToShow,
            user: user,
            features: features,
            multitenancySettings: _multitenancySettings
        );
    }
    
    public async Task<TimeZoneViewModel[]> GetTimeZones(CancellationToken cancellationToken)
    {
        var translation = await _translationCache.GetTranslationAsync(cancellationToken: cancellationToken).ConfigureAwait(false);
        
        // Union drops entries equal to ones already yielded, under TimeZoneViewModel equality, and
        // keeps first-seen order, so the system default entry leads.
        return new[]{ TimeZoneViewModel.SystemDefault(translation) }
            .Union(SystemTimeZones.Get()
                .Select(a => new TimeZoneViewModel(a.IanaId, a.DisplayName)))
            .ToArray();
    }
}
