/*
 * Bundles the inputs for building a grouped day work summary: per-user work settings, activity
 * timelines, active-time settings, archived user ids, a date range, a grouping and daily hours.
 */
using System;
using System.Collections.Generic;

using Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Personal.Dashboard;

/// <summary>
/// TGroup only flows into Grouping; record equality compares the array and set by reference, not by
/// contents.
/// </summary>
public record DayWorkSummaryCreateGroupedParameters<TGroup>(
	WorkSettingsByUserIdParameters WorkSettingsByUserIdParameters,
	ActivityTimeTimeline[] ActivityTimeTimelines,
	ServerActiveTimeSettings ActiveTimeSettings,
	IReadOnlySet<int> ArchivedUserIds,
	DateOnly From,
	DateOnly To,
	WorkTimelineGrouping<TGroup> Grouping,
	TimeOnlyHoursInterval HoursOfDay
);
