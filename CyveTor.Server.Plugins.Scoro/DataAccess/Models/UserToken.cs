namespace CyveTor.Server.Plugins.Scoro.DataAccess.Models;

/// <summary>
/// A Scoro user's sign-in: the token and the user's id in Scoro.
/// </summary>
public record UserToken(string Token, int UserId);
