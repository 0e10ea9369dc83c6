namespace CyveTor.Server.Plugins.FreshBooks.DataAccess.Models;

/// <summary>
/// A member of a project: its FreshBooks identity id and email.
/// </summary>
public record FreshBooksMember(int Id, string? Email);
