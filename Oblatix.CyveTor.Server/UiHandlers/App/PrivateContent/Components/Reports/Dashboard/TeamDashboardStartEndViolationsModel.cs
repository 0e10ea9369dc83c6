namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Dashboard;

/// <summary>
/// The days of the current period a user arrived late or left early.
/// </summary>
public sealed record TeamDashboardStartEndViolationsModel(string DisplayName, DateOnly[] ArrivedLate, DateOnly[] LeftEarly);
