namespace CyveTor.Server.Plugins.Asana.DataAccess.Models;

/// <summary>
/// The Asana account the administrator connected, whose refresh token reads the tasks.
/// </summary>
public record AdminUser(string Username, string? RefreshToken);
