using Oblatix.CyveTor.Server.LeaveOfAbsence;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Dashboard;

/// <summary>
/// A user on leave today.
/// </summary>
public sealed record TeamDashboardOnLeaveModel(string DisplayName, LeaveType LeaveType);
