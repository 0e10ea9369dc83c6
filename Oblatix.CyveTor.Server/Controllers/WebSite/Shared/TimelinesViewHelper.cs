/*
 * Builds the website's nested view of users, their environments and each environment's timelines,
 * and trims or labels that view for display. GetUserEnvironmentsAsync does the main work. It keeps
 * the website timelines that the analytics service reports for the requested team or users, adds
 * one generated server-side Productivity and Categories timeline per owner, then groups by owner
 * and environment. It orders and hides entries using view properties and the environment order
 * saved in app settings. FilterOutArchivedUsersWithNoDataAsync later prunes that tree in place for
 * a given day. Every naming method reads the translation loaded once in the constructor.
 */
using Autofac;
using Autofac.Core;
using Oblatix.CyveTor.Server.Controllers.Api;
using Oblatix.CyveTor.Server.Controllers.WebSite.Analysis.TimelinesAndDevices;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Timelines;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Timelines.ViewProperties;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Personal.DayView;
using Oblatix.CyveTor.Server.Controllers.WebSite.Shared.EnvironmentDisplay;
using Oblatix.CyveTor.Server.ProductivityAndCategories;
using Oblatix.CyveTor.Server.Screenshots;
using Oblatix.CyveTor.Server.TranslationServices;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.DeviceInformation;
using Oblatix.CyveTor.Shared.Extensions;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Reporting;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.Reporting.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.Tags;
using Oblatix.CyveTor.Shared.Tags.Labels;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Oblatix.CyveTor.Shared.Users;
using Microsoft.AspNetCore.Authorization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using static Oblatix.CyveTor.Server.Controllers.WebSite.Analysis.TimelinesAndDevices.TimelinesController;
using static Oblatix.CyveTor.Server.Controllers.WebSite.Analysis.TimelinesAndDevices.UserAndEnvironmentsController;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared;

/// <summary>
/// Turns timeline and environment data into display models for the website, and supplies shared
/// name and tag helpers for the timeline controllers.
/// </summary>
public class TimelinesViewHelper
{
    private readonly AnalyticsService                        _analyticsService;
    private readonly GlobalAppSettings                       _appSettings;
    private readonly ScreenshotsDatabase                     _screenshotsDatabase;
    private readonly IActivityReportDatabase                 _activityReportDatabase;
    private readonly ITimelineService                        _timelineService;
    private readonly IUserDatabase                           _userDatabase;
    private readonly ITimelineViewPropertiesReader           _timelineViewPropertiesReader;
    private readonly ProductivityAssignmentsReader           _productivityAssignmentsReader;
    private readonly TimelinesHandlerHelper                  _timelinesHandlerHelper;
    /// <summary>
    /// Not readonly because Init assigns it after construction starts; the constructor waits for
    /// Init, so it is set before any other member runs.
    /// </summary>
    private          Translation                             _translation;
    /// <summary>
    /// Decides whether GetDeviceName labels the local environment with the "cloud" or the "server"
    /// translation.
    /// </summary>
    private readonly bool                                    _isCloud;
    /// <summary>
    /// Keys are timeline schema type names and values are the ids that server-side timeline
    /// visibility is stored under in the environment display settings.
    /// </summary>
    private readonly Dictionary<string, string>              _oldDeviceEditorServerEnvironmentIdsByTimelineTypes = new()
    {
        { "CyveTor/Tags", "Tags" },
        { "CyveTor/AutoTags", "AutoTags" },
        { "CyveTor/Productivity", "Productivity" },
        { "CyveTor/Categories", "Categories" },
    };

    /// <summary>
    /// All dependencies are injected; the translation is read from the cache right here, so
    /// building this helper does one blocking async load.
    /// </summary>
    public TimelinesViewHelper(TimelinesHandlerHelper timelinesHandlerHelper,
                               AnalyticsService analyticsService,
                               GlobalAppSettings appSettings,
                               ScreenshotsDatabase screenshotsDatabase,
                               IActivityReportDatabase activityReportDatabase,
                               ITimelineService timelineService,
                               IUserDatabase userDatabase,
                               TranslationCache translationCache,
                               ITimelineViewPropertiesReader timelineViewPropertiesReader,
                               ProductivityAssignmentsReader productivityAssignmentsReader)
    {
        _analyticsService              = analyticsService;
        _appSettings                   = appSettings;
        _screenshotsDatabase           = screenshotsDatabase;
        _activityReportDatabase        = activityReportDatabase;
        _timelineService               = timelineService;
        _userDatabase                  = userDatabase;
        _timelineViewPropertiesReader  = timelineViewPropertiesReader;
        _productivityAssignmentsReader = productivityAssignmentsReader;
        _timelinesHandlerHelper        = timelinesHandlerHelper;
        // A snapshot is read once, so a change to the authentication type after construction does
        // not change the label this instance uses.
        _isCloud                       = _appSettings.GetSnapshot().AuthenticationType() == "OpenIdConnect";
        // Blocks until the translation is loaded, because the naming methods dereference
        // _translation without a null check.
        Init(translationCache).Wait();
    }

    /// <summary>
    /// Fetches the current translation from the cache and stores it for every later name lookup.
    /// </summary>
    private async Task Init(TranslationCache cache)
    {
        _translation = await cache.GetTranslationAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Returns only the website timelines that appear in the analytics result for the team or users
    /// and whose environment is known. A timeline with a null EnvironmentId, or one whose
    /// environment is missing from the map, is dropped even when analytics lists it.
    /// </summary>
    private async Task<Timeline[]> GetTimelinesAsync(GetTimelinesResult timelinesResult,
                                                     int? teamId,
                                                     string[] userIds,
                                                     Dictionary<string, TimelineEnvironment> environmentByEnvironmentId,
                                                     CancellationToken cancellationToken)
    {
        // The analytics call acts as the team and user filter; only its timeline keys are used, in
        // a set for constant-time lookup below.
        var timelineKeys = (await _analyticsService.GetTimelinesAsync(null, teamId, userIds, cancellationToken, false).ConfigureAwait(false))
                          .Select(t => t.TimelineKey)
                          .ToHashSet();
        // The null check comes first because a Dictionary throws on a null key in ContainsKey.
        return timelinesResult.Timelines.Where(t => timelineKeys.Contains(t.TimelineKey) &&
                                                    t.EnvironmentId != null && environmentByEnvironmentId.ContainsKey(t.EnvironmentId))
                              .ToArray();
    }

    /// <summary>
    /// Reports whether the user now has a visible timeline the caller did not already have, for
    /// example when a page polls for additions. Hidden environments and timelines are excluded, so
    /// a new hidden timeline yields false.
    /// </summary>
    public async Task<bool> CheckForNewTimelines(string[] existingTimelineKeys, int userId, bool asAnotherUser, CancellationToken cancellationToken)
    {
        // Uses the user-defined order so the saved visibility settings apply; includeHidden false
        // removes hidden entries before the comparison.
        var users                                            = await GetUserEnvironmentsAsync(null, null, [userId.ToString()], true, asAnotherUser, false, cancellationToken).ConfigureAwait(false);
        var timelineKeys = users.SelectMany(u => u.Environments.Where(e => e.IsVisible)
                                                      .SelectMany(e => e.Timelines
                                                                        .Where(t => t.TimelineKey != null)
                                                                        .Select(t => t.TimelineKey)));
        // Keys are compared by exact string match; an empty existingTimelineKeys array makes this
        // true as soon as any visible keyed timeline exists.
        return timelineKeys.Any(tk => !existingTimelineKeys.Contains(tk));
    }

    /// <summary>
    /// Wraps the single user's environment tree with the day-start shift and a flag for whether any
    /// environment in it is server-side.
    /// </summary>
    public async Task<PersonalTimelinesResult> GetPersonalTimelineResultAsync(string userId, bool asAnotherUser, bool includeHidden, DayStartShift dayStartShift, CancellationToken cancellationToken)
    {
        var users = await GetUserEnvironmentsAsync(null, null, [userId], true, asAnotherUser, includeHidden, cancellationToken).ConfigureAwait(false);
        // ServerTimelineExists follows the "Server" EnvironmentType set in
        // GetUserEnvironmentsAsync, which covers both server-environment timelines and the
        // generated Productivity and Categories ones.
        return new PersonalTimelinesResult
        {
            Users = users,
            ShiftDayStart = dayStartShift,
            ServerTimelineExists = users.SelectMany(u => u.Environments).Any(e => e.EnvironmentType == "Server"),
        };
    }

    /// <summary>
    /// A null or empty timelineSchemas means all schemas; otherwise only timelines whose schema
    /// type name is listed are kept. With userDefinedOrder the saved order and visibility apply;
    /// without it every environment and timeline counts as visible. includeHidden keeps hidden
    /// items in the result but still marks them.
    /// </summary>
    public async Task<UserDetailsViewModel[]> GetUserEnvironmentsAsync(string[] timelineSchemas,
                                                                       int? teamId,
                                                                       string[] userIds,
                                                                       bool userDefinedOrder,
                                                                       bool asAnotherUser,
                                                                       bool includeHidden,
                                                                       CancellationToken cancellationToken)
    {
        var appSettings = _appSettings.GetSnapshot();
        // Loads the full website timeline set with its environments and users; the team and user
        // filter is applied afterwards in GetTimelinesAsync.
        var timelinesResult = await _timelinesHandlerHelper.GetTimelinesForWebsiteAsync(null, false, null, null, cancellationToken).ConfigureAwait(false);
        // ToDictionary throws if two environments share an EnvironmentId.
        var environmentByEnvironmentId = timelinesResult.TimelineEnvironments.ToDictionary(x => x.Environment.EnvironmentId);
        var timelines = await GetTimelinesAsync(timelinesResult, teamId, userIds, environmentByEnvironmentId, cancellationToken).ConfigureAwait(false);

        // Only the environment ids are kept, to set HasScreenshots on each environment below.
        var screenshots = await _screenshotsDatabase.GetAllAsync(cancellationToken);
        var environmentIdsWithScreenshots = screenshots.Select(s => s.EnvironmentId)
                                                       .ToHashSet();
        // Null unless userDefinedOrder is set and settings are saved; every later use treats null
        // as "no ordering, everything visible".
        var environmentSettingsById = GetEnvironmentSettingsById(userIds, userDefinedOrder, asAnotherUser, appSettings);
        // A timeline in this environment is classed as "Server" and every other one as "Device".
        var serverEnvironmentId     = appSettings.GetEnvironmentEnvironmentId();

        // Lazy query; nothing runs until the final ToArray. AutoTags timelines count as external
        // sources even without a Source. The properties key pairs the environment id with the
        // schema type name.
        var viewTimelines = timelines.Where(t => EnumerableExtensions.IsNullOrEmpty(timelineSchemas) || timelineSchemas.Contains(t.Schema.Type.Name))
                                     .Select(t => new ViewTimeline(t.TimelineKey,
                                                                   t.OwnerId,
                                                                   t.IsTimelinePrivate(),
                                                                   t.Source != null || t.Schema.Type.Name == "CyveTor/AutoTags",
                                                                   t.EnvironmentId == serverEnvironmentId ? "Server" : "Device",
                                                                   new(t.EnvironmentId, t.Schema.Type.Name),
                                                                   t.Name));

        // The flags below also honour the schema filter, so a filter of only "CyveTor/Categories"
        // suppresses the generated Productivity timelines even when productivity is defined.
        var productivityAssignments = await _productivityAssignmentsReader.GetAsync(cancellationToken).ConfigureAwait(false);
        var isProductivityDefined   = (EnumerableExtensions.IsNullOrEmpty(timelineSchemas) || timelineSchemas.Contains("CyveTor/Productivity")) && productivityAssignments.IsProductivityDefined;
        var isCategoriesDefined     = (EnumerableExtensions.IsNullOrEmpty(timelineSchemas) || timelineSchemas.Contains("CyveTor/Categories")) && productivityAssignments.IsCategoriesDefined;

        if (isProductivityDefined || isCategoriesDefined)
        {
            // Owners come from all team or user timelines, not from the schema-filtered list, so
            // generated timelines still appear when the filter excludes Applications and
            // Documents. For example, two users with Applications timelines and Categories defined
            // give two Categories timelines.
            var timelineOwnerIds = timelines.Where(t => t.Schema.Type.Name is "CyveTor/Applications" or "CyveTor/Documents")
                                            .Select(t => t.OwnerId)
                                            .Distinct()
                                            .ToArray();
            // Yields one server-environment timeline per owner, with a formatted key, not private,
            // marked external and with no name, so GetTimelineDisplayName falls back to the
            // translated type.
            IEnumerable<ViewTimeline> ProductivityAndCategoriesGenerator(string timelineType)
            {
                foreach (var userId in timelineOwnerIds)
                {
                    yield return new(ProductivityAndCategoriesTimelineKeyFormatter.Format(timelineType, userId),
                                     userId,
                                     false,
                                     true,
                                     "Server",
                                     new(serverEnvironmentId, timelineType),
                                     null);
                }
            }

            // Concat keeps evaluation lazy; the generator runs once per final enumeration.
            if (isProductivityDefined)
            {
                viewTimelines = viewTimelines.Concat(ProductivityAndCategoriesGenerator("CyveTor/Productivity"));
            }

            if (isCategoriesDefined)
            {
                viewTimelines = viewTimelines.Concat(ProductivityAndCategoriesGenerator("CyveTor/Categories"));
            }
        }

        // Joins each timeline with its view properties and environment, groups by owner, then
        // groups by an anonymous key with value equality. Timelines that share the same
        // environment, type, settings, name, display order and editor properties become one
        // environment entry. Environments sort by DisplayOrder, then saved order, with missing
        // values last, then by name. Users sort by display name. A user whose environments are all
        // filtered out is kept with an empty array.
        return viewTimelines.Select(t => new
                             {
                                 ViewTimeline          = t,
                                 EnvironmentProperties = _timelineViewPropertiesReader.GetEnvironmentViewProperties(t.PropertiesKey),
                                 TimelineProperties    = _timelineViewPropertiesReader.GetTimelineViewProperties(t.PropertiesKey),
                                 Environment           = t.PropertiesKey.EnvironmentId == null ? null : environmentByEnvironmentId.GetValueOrDefault(t.PropertiesKey.EnvironmentId)
                             })
                            .GroupBy(tx => tx.ViewTimeline.OwnerId)
                            .Select(usr => new UserDetailsViewModel
                             {
                                DisplayName = timelinesResult.Users[usr.Key].DisplayName,
                                Environments = usr.GroupBy(tx => new
                                                   {
                                                       tx.Environment,
                                                       tx.ViewTimeline.EnvironmentType,
                                                       EnvironmentSettings = environmentSettingsById != null &&
                                                                             (tx.ViewTimeline.PropertiesKey.EnvironmentId != null || tx.EnvironmentProperties.EditorProperties?.EditorEnvironmentId != null)
                                                                                 ? environmentSettingsById.GetValueOrDefault(tx.EnvironmentProperties.EditorProperties?.EditorEnvironmentId ?? tx.ViewTimeline.PropertiesKey.EnvironmentId)
                                                                                 : null,
                                                       EnvironmentName = tx.EnvironmentProperties.NameTranslationKey == null && tx.ViewTimeline.PropertiesKey.EnvironmentId != null
                                                                             ? tx.Environment?.DeviceDisplayName
                                                                             : _translation.Mapper.GetValueOrDefault(tx.EnvironmentProperties.NameTranslationKey),
                                                       tx.EnvironmentProperties.DisplayOrder,
                                                       tx.EnvironmentProperties.EditorProperties
                                                   })
                                                  .OrderBy(env => env.Key.DisplayOrder ?? int.MaxValue)
                                                  .ThenBy(env => env.Key.EnvironmentSettings?.Order ?? int.MaxValue)
                                                  .ThenBy(env => env.Key.EnvironmentName)
                                                  .Select(env => new EnvironmentDetailsViewModel
                                                   {
                                                      EnvironmentId = env.Key.Environment?.Environment.EnvironmentId,
                                                      EditorProperties = EnvironmentEditorPropertiesModel.Create(env.Key.Environment?.Environment.EnvironmentId, env.Key.EditorProperties),
                                                      DeviceName = env.Key.EnvironmentName,
                                                      OperatingSystemName = env.Key.Environment?.Environment.OperatingSystemName,
                                                      EnvironmentType = env.Key.EnvironmentType,
                                                      IsVisible = env.Key.EnvironmentSettings?.Visibility == null || env.Key.EnvironmentSettings?.Visibility == EnvironmentVisibility.Visible,
                                                      HasScreenshots = env.Key.Environment?.Environment.EnvironmentId != null && environmentIdsWithScreenshots.Contains(env.Key.Environment?.Environment.EnvironmentId),
                                                      Timelines = env.OrderBy(tim => tim.TimelineProperties.DisplayOrder)
                                                                     .Select(tim =>
                                                                      {
                                                                          // Server-side timelines take their visibility from
                                                                          // settings saved under the type names mapped in
                                                                          // _oldDeviceEditorServerEnvironmentIdsByTimelineTypes,
                                                                          // such as "Tags" for "CyveTor/Tags". Unmapped
                                                                          // types look up the empty string, and a missing
                                                                          // entry leaves the timeline visible.
                                                                          var oldServerEnvironmentSettings = env.Key.EnvironmentType == "Server"
                                                                                                                 ? environmentSettingsById?.GetValueOrDefault(_oldDeviceEditorServerEnvironmentIdsByTimelineTypes.GetValueOrDefault(tim.ViewTimeline.PropertiesKey.TimelineType) ?? "")
                                                                                                                 : null;
                                                                          // The visibility argument is true when no
                                                                          // server-side setting is found or it equals Visible;
                                                                          // the Where after it reads this value to drop hidden
                                                                          // timelines unless includeHidden is set.
                                                                          return new TimelineDetailsViewModel(tim.ViewTimeline.TimelineKey,
                                                                                                              tim.ViewTimeline.PropertiesKey.TimelineType,
                                                                                                              GetTimelineDisplayName(tim.ViewTimeline.TimelineName, tim.ViewTimeline.PropertiesKey.TimelineType),
                                                                                                              tim.ViewTimeline.IsPrivate,
                                                                                                              tim.ViewTimeline.IsExternalSource,
                                                                                                              null,
                                                                                                              oldServerEnvironmentSettings?.Visibility == null || oldServerEnvironmentSettings.Visibility == EnvironmentVisibility.Visible,
                                                                                                              null,
                                                                                                              null);
                                                                      })
                                                                     .Where(tim => includeHidden || tim.IsVisible)
                                                                     .ToArray()
                                                   })
                                                  .Where(e => includeHidden || (e.IsVisible && e.Timelines.Any(t => t.IsVisible)))
                                                  .ToArray()
                             })
                            .OrderBy(u => u.DisplayName)
                            .ToArray();
    }

    /// <summary>
    /// Turns the saved environment list into a lookup whose Order is the position in that list. For
    /// example, [A Visible, B Hidden] gives A → (0, Visible) and B → (1, Hidden).
    /// </summary>
    private static Dictionary<string, EnvironmentSettings> GetEnvironmentSettingsById(string[] userIds, bool userDefinedOrder, bool asAnotherUser, IGlobalAppSettingsSnapshot snapshot)
    {
        if (userDefinedOrder)
        {
            // For another user, userIds must hold exactly one numeric id, or Single throws;
            // SingleOrDefault also throws if that user has two saved entries.
            var settings = asAnotherUser
                               ? snapshot.GetEnvironmentDisplay()?.OtherUsers?.SingleOrDefault(e => e.UserId == userIds.Single().AsInt32())?.SaveDeviceOrderViewModel
                               : snapshot.GetEnvironmentDisplay()?.Environments;
            // A repeated EnvironmentId in the saved list makes ToDictionary throw.
            return settings?.Select((environment, order) => (environment, order)).ToDictionary(x => x.environment.EnvironmentId, x => new EnvironmentSettings(x.order, x.environment.Visibility));
        }

        // Null tells the caller to skip saved ordering and visibility entirely.
        return null;
    }

    /// <summary>
    /// Removes timelines of archived users that have no activity on the given day, then removes
    /// environments and users that this leaves empty. The passed view models are mutated in place
    /// as well as returned.
    /// </summary>
    public async Task<UserDetailsViewModel[]> FilterOutArchivedUsersWithNoDataAsync(UserDetailsViewModel[] userViewModels, DateOnly date, CancellationToken cancellationToken = default)
    {
        // An empty input returns at once with no database calls.
        if (!userViewModels.Any())
        {
            return userViewModels;
        }

        // All keys in the tree are sent, so the lookup can limit itself to timelines actually
        // shown.
        var timelineKeys = userViewModels.SelectMany(u => u.Environments)
                                         .SelectMany(e => e.Timelines)
                                         .Select(t => t.TimelineKey)
                                         .ToHashSet();
        // Only the keys of the yielded timelines are needed for the pruning step.
        var archivedTimelineKeysWithNoData = await GetArchivedTimelinesWithNoDataAsync(timelineKeys, date, cancellationToken).Select(t => t.TimelineKey).ToHashSetAsync(cancellationToken: cancellationToken).ConfigureAwait(false);
        return FilterOutArchivedUsersWithNoData(userViewModels, archivedTimelineKeysWithNoData);
    }

    /// <summary>
    /// Yields the shown timelines owned by archived users whose recorded activity span, shifted by
    /// the day-start setting, does not contain the date. Each early exit returns nothing before
    /// touching the activity database.
    /// </summary>
    private async IAsyncEnumerable<Timeline> GetArchivedTimelinesWithNoDataAsync(IReadOnlySet<string> timelineKeys, DateOnly date, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // With no keys there is nothing to match, so the user and timeline loads are skipped.
        if (!timelineKeys.Any())
        {
            yield break;
        }

        var dayStartShift           = _appSettings.GetSnapshot().GetDayStartShift();
        // Active users are excluded here, so their timelines are never pruned whatever their
        // activity.
        var archivedUserByUserId = (await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false)).Where(u => u.ActiveStatus == UserActiveStatus.Archived)
                                                                                                                  .ToDictionary(u => u.UserId);
        if (!archivedUserByUserId.Any())
        {
            yield break;
        }

        // Keyed by PublishKey because the activity summaries identify timelines by publish key,
        // not timeline key.
        var archivedUsersTimelineByPublishKey = (await _timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false)).Where(t => archivedUserByUserId.ContainsKey(t.OwnerId) &&
                                                                                                                                              timelineKeys.Contains(t.TimelineKey))
                                                                                                                                  .ToDictionary(t => t.PublishKey);
        if (!archivedUsersTimelineByPublishKey.Any())
        {
            yield break;
        }

        // A timeline is yielded only when its summary is returned and the date lies outside its
        // span. For example, with a first activity on the 5th and a last on the 9th, the 4th or
        // the 10th yields it and the 5th through the 9th keeps it. A timeline with no returned
        // summary is never yielded.
        var query = _activityReportDatabase.GetTimelineActivitySummaries(archivedUsersTimelineByPublishKey.Keys.ToArray(), cancellationToken)
                                           .Where(t => date < t.FirstActivityStartTime.ShiftedStartDate(dayStartShift) || date > t.LastActivityEndTime.ShiftedEndDate(dayStartShift))
                                           .Select(t => archivedUsersTimelineByPublishKey[t.TimelinePublishKey])
                                           .ConfigureAwait(false);
        // Re-yields the mapped timelines as they stream in, so the caller can collect them without
        // buffering here.
        await foreach (var timeline in query)
        {
            yield return timeline;
        }
    }

    /// <summary>
    /// Prunes bottom-up: timelines first, then environments they emptied, then users whose
    /// environments were all removed. Environments or users that were already empty are left alone,
    /// because removal only follows a pruning step.
    /// </summary>
    private UserDetailsViewModel[] FilterOutArchivedUsersWithNoData(UserDetailsViewModel[] userViewModels, IReadOnlySet<string> archivedTimelineKeysWithNoData)
    {
        if (!archivedTimelineKeysWithNoData.Any())
        {
            return userViewModels;
        }

        // The removal sets are allocated only when needed, so the common case allocates nothing.
        HashSet<UserDetailsViewModel> usersToRemove = null;
        foreach (var u in userViewModels)
        {
            HashSet<EnvironmentDetailsViewModel> environmentsToRemove = null;
            foreach (var e in u.Environments)
            {
                // Environments without a matching timeline keep their existing array untouched.
                if (e.Timelines.Any(t => archivedTimelineKeysWithNoData.Contains(t.TimelineKey)))
                {
                    e.Timelines = e.Timelines.Where(t => !archivedTimelineKeysWithNoData.Contains(t.TimelineKey))
                                   .ToArray();
                    // Only an environment emptied by this step is queued for removal.
                    if (!e.Timelines.Any())
                    {
                        environmentsToRemove ??= [];
                        environmentsToRemove.Add(e);
                    }
                }
            }

            // Reference equality on the view models decides which environments are removed.
            if (environmentsToRemove != null)
            {
                u.Environments = u.Environments.Where(e => !environmentsToRemove.Contains(e))
                                  .ToArray();
                // A user is dropped only when pruning left no environment at all.
                if (!u.Environments.Any())
                {
                    usersToRemove ??= [];
                    usersToRemove.Add(u);
                }
            }
        }

        // The array is rebuilt only when at least one user is removed; otherwise the same instance
        // is returned.
        if (usersToRemove != null)
        {
            userViewModels = userViewModels.Where(u => !usersToRemove.Contains(u))
                                           .ToArray();
        }

        return userViewModels;
    }

    /// <summary>
    /// Intermediate row built in GetUserEnvironmentsAsync; PropertiesKey pairs the environment id
    /// with the timeline type and drives the view-properties lookups.
    /// </summary>
    private record ViewTimeline(string TimelineKey, int OwnerId, bool IsPrivate, bool IsExternalSource, string EnvironmentType, TimelineViewPropertiesKey PropertiesKey, string TimelineName);

    /// <summary>
    /// Order is the position in the saved list and Visibility is compared with
    /// EnvironmentVisibility.Visible, with null also counting as visible.
    /// </summary>
    private record EnvironmentSettings(int Order, string Visibility);

    /// <summary>
    /// Prefers the change-log schema's display name and falls back to the raw type name when none
    /// is registered.
    /// </summary>
    public static string GetTimelineTypeName(Timeline timeline)
    {
        return ChangeLogSchemas.GetDisplayName(timeline.Schema.Type.Name) ?? timeline.Schema.Type.Name;
    }

    /// <summary>
    /// Treats a missing name, or a name that is itself a known schema name, as no custom name and
    /// returns the translated type, which may be null if untranslated. Any other name is returned
    /// as given.
    /// </summary>
    private string GetTimelineDisplayName(string timelineName, string timelineTypeName)
    {
        if (timelineName == null || ChangeLogSchemas.GetDisplayName(timelineName) != null)
        {
            return _translation.Mapper.GetValueOrDefault(timelineTypeName);
        }

        return timelineName;
    }

    /// <summary>
    /// Passes a lazy getter so the environment lookup runs only when the timeline is not in the
    /// DeviceInfo's environment; a null EnvironmentId passes a null environment to
    /// GetDeviceDisplayName.
    /// </summary>
    public string GetDeviceName(Timeline timeline, DeviceInfo deviceInfo, Func<string, TimelineEnvironment> getTimelineEnvironment) => GetDeviceName(timeline,
                                                                                                                                                  deviceInfo,
                                                                                                                                                  () => timeline.GetDeviceDisplayName(timeline.EnvironmentId == null
                                                                                                                                                                                          ? null
                                                                                                                                                                                          : getTimelineEnvironment(timeline.EnvironmentId)));

    /// <summary>
    /// Same choice as GetDeviceName but returns the environment's DeviceSystemName; it expects
    /// getTimelineEnvironment to return an environment for any non-null id, since its result is
    /// dereferenced.
    /// </summary>
    public string GetDeviceSystemName(Timeline timeline, DeviceInfo deviceInfo, Func<string, TimelineEnvironment> getTimelineEnvironment) => GetDeviceName(timeline,
                                                                                                                                                      deviceInfo,
                                                                                                                                                      () => timeline.EnvironmentId != null
                                                                                                                                                                ? getTimelineEnvironment(timeline.EnvironmentId).Environment.DeviceSystemName
                                                                                                                                                                : null);

    /// <summary>
    /// Compares the timeline's environment with the DeviceInfo's environment and defers the rest to
    /// the id overload.
    /// </summary>
    public string GetDeviceName(Timeline timeline, DeviceInfo deviceInfo, Func<string> getDeviceName) => GetDeviceName(timeline.EnvironmentId, deviceInfo.EnvironmentId, getDeviceName);

    /// <summary>
    /// Matching ids give the translated "cloud" or "server" label, chosen by _isCloud, or an empty
    /// string when untranslated; otherwise the getter is called. Two null ids compare equal and
    /// also get the label.
    /// </summary>
    public string GetDeviceName(string timelineEnvironmentId, string deviceEnvironmentId, Func<string> getDeviceName) => timelineEnvironmentId == deviceEnvironmentId
                                                                                                                             ? !_isCloud
                                                                                                                                   ? _translation.Mapper.GetValueOrDefault("server") ?? ""
                                                                                                                                   : _translation.Mapper.GetValueOrDefault("cloud")  ?? ""
                                                                                                                             : getDeviceName();

    /// <summary>
    /// Builds the tag's display name from the keys of its report groups, in their given order.
    /// </summary>
    public static string GetTagName(IEnumerable<ReportGroup> groups)
    {
        return TagUtil.GetDisplayName(groups.Select(g => g.Key));
    }

    /// <summary>
    /// True when any group key equals the billable label; an empty sequence gives false.
    /// </summary>
    public static bool IsTagBillable(IEnumerable<ReportGroup> groups)
    {
        return groups.Any(x => x.Key.Equals(TagLabels.Billable));
    }
}
