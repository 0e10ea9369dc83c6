namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Dashboard;

/// <summary>
/// The current period's past work days a user should have worked and has no work time.
/// </summary>
public sealed record TeamDashboardMissingDataModel(string DisplayName, DateOnly[] Days);
