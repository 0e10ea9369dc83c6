/*
 * A leave type by id, with a display name and an optional colour.
 */
namespace Oblatix.CyveTor.Server.LeaveOfAbsence;

public sealed record LeaveType(int Id)
{
    public string Name { get; init; } = "";

    public string? Color { get; init; }
}
