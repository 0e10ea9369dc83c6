namespace CyveTor.Server.Plugins.FreshBooks.DataAccess.Models;

/// <summary>
/// A FreshBooks project with its services and members.
/// </summary>
public record FreshBooksProject(int Id, string Title, int? ClientId, FreshBooksMember[]? Members, FreshBooksService[] Services);
