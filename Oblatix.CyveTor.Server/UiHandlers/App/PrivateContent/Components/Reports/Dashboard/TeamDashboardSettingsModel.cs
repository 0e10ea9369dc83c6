namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Dashboard;

/// <summary>
/// Which parts the dashboard can show: expected work time, required presence and the annual
/// leave allowance, as the settings have them on.
/// </summary>
public sealed record TeamDashboardSettingsModel(bool ExpectedWorkTimeEnabled, bool RequiredPresenceEnabled, bool AnnualLeaveAllowanceEnabled);
