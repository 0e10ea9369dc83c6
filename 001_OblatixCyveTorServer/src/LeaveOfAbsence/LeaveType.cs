namespace Oblatix.CyveTor.Server.LeaveOfAbsence;

public sealed record LeaveType(int Id);
