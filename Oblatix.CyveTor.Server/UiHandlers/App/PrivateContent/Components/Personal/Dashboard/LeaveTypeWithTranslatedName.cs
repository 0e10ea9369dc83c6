using Oblatix.CyveTor.Server.LeaveOfAbsence;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Dashboard;

/// <summary>
/// A leave type as the dashboards show it.
/// </summary>
public sealed record LeaveTypeWithTranslatedName(int Id, string Name, string? Color)
{
    public static LeaveTypeWithTranslatedName? Create(LeaveType? leaveType) => leaveType == null ? null : new(leaveType.Id, leaveType.Name, leaveType.Color);
}
