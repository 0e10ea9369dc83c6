namespace Oblatix.CyveTor.Shared.Users;

/// <summary>
/// A user as it was saved.
/// </summary>
public sealed record UserSaved(ServerUser User);
