namespace CyveTor.Server.Plugins.FreshBooks.DataAccess.Models;

/// <summary>
/// A project with one of its services, or with none for the project itself.
/// </summary>
public record ProjectAndService(FreshBooksProject Project, FreshBooksService? Service);
