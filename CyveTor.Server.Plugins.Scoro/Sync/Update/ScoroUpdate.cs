using CyveTor.Server.Plugins.Scoro.DataAccess.Models;

namespace CyveTor.Server.Plugins.Scoro.Sync.Update;

/// <summary>
/// A change of a Scoro time entry: no Before to create, no After to delete.
/// </summary>
public record ScoroUpdate(ScoroTimeEntry? Before, ScoroTimeEntry? After);
