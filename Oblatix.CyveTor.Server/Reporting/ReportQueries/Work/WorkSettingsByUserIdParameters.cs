using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;

/// <summary>
/// The users, the settings and their approved leaves, from which each user's work settings come.
/// </summary>
public sealed record WorkSettingsByUserIdParameters(int[] UserIds, IGlobalAppSettingsSnapshot Snapshot, Leave[] Leaves, LeaveType[] LeaveTypes);
