/*
 * Holds the day work summary returned for a team dashboard. It carries a period comparison,
 * violation lists, leave and missing-data lists, and the dashboard's display settings.
 */
namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Dashboard;

public record GetTeamDashboardDayWorkSummaryResponse
  (TeamDashboardDayWorkSummaryPeriodicalComparisonModel PeriodicalComparisonData,
   TeamDashboardStartEndViolationsModel[] StartEndViolations,
   TeamDashboardWorkTimeViolationsModel[] WorkTimeViolations,
   TeamDashboardOnLeaveModel[] UsersOnLeave,
   TeamDashboardMissingDataModel[] UsersMissingData,
   TeamDashboardUpcomingLeavesModel[] UpcomingLeaves,
   TeamDashboardSettingsModel Settings)
  {
    /// <summary>
    /// Empty sets every data part to null, not to an empty array, so consumers must null-check
    /// them. Only Settings is built, with all three flags false. Each access returns a new
    /// instance.
    /// </summary>
    public static GetTeamDashboardDayWorkSummaryResponse Empty => new(null, null, null, null, null, null,
                                                                      new TeamDashboardSettingsModel(false, false,
                                                                          false));
  }
