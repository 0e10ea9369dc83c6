namespace CyveTor.Server.Plugins.Asana.DataAccess.Models;

/// <summary>
/// The Asana account (gid, e-mail) a user connected.
/// </summary>
public record AsanaUser(string Id, string Email);
