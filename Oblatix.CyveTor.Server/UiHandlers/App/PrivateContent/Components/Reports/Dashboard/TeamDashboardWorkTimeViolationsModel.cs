using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Dashboard;

/// <summary>
/// A user's work time short of the expected on the current period's past days that fell short.
/// </summary>
public sealed record TeamDashboardWorkTimeViolationsModel(string DisplayName, int Days, TimeSpanSeconds WorkTime, TimeSpanSeconds ExpectedWorkTime, TimeSpanSeconds Difference);
