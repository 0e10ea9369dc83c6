namespace Oblatix.CyveTor.Shared.Users;

/// <summary>
/// A user of the server, signing in as a Windows user or as one of the server's own ("CyveTor").
/// </summary>
public sealed record ServerUser
{
    public int UserId { get; init; }
    public string UserType { get; init; } = "";
    public string Username { get; init; } = "";
}
