namespace Oblatix.CyveTor.Shared.Users;

/// <summary>
/// Archived users keep their data but take no licence seat.
/// </summary>
public enum UserActiveStatus
{
    Active,
    Archived,
    Deactivated
}
