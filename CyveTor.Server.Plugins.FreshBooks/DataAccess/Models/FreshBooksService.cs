/*
 * Holds a FreshBooks service: its numeric id and its name.
 */
namespace CyveTor.Server.Plugins.FreshBooks.DataAccess.Models;

public record FreshBooksService(int Id, string Name);
