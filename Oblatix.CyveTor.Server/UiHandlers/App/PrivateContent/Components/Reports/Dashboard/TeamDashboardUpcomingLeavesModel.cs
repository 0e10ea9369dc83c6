using Oblatix.CyveTor.Server.LeaveOfAbsence;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Dashboard;

/// <summary>
/// An approved leave starting after today.
/// </summary>
public sealed record TeamDashboardUpcomingLeavesModel(string DisplayName, DateOnly From, DateOnly To, LeaveType LeaveType);
