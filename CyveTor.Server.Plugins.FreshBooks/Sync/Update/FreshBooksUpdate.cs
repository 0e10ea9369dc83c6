using CyveTor.Server.Plugins.FreshBooks.DataAccess.Models;

namespace CyveTor.Server.Plugins.FreshBooks.Sync.Update;

/// <summary>
/// A time entry to create (no Before), change, or delete (no After).
/// </summary>
public record FreshBooksUpdate(FreshBooksTimeEntry? Before, FreshBooksTimeEntry? After);
