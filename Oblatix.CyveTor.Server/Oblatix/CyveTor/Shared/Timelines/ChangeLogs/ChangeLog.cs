namespace Oblatix.CyveTor.Shared.Timelines.ChangeLogs;

/// <summary>
/// A timeline's changes in order; new changes are appended with the next sequence, and a new
/// entity gets the next entity id.
/// </summary>
public sealed class ChangeLog(IEnumerable<Change> changes)
{
    private readonly List<Change> _changes = changes.ToList();
    private int _lastEntityId = changes.Select(a => a.EntityId).DefaultIfEmpty().Max();

    public IReadOnlyList<Change> Changes => _changes;

    public long LastSequence => _changes.Count == 0 ? 0 : _changes[^1].Sequence;

    /// <summary>
    /// Sets an entity's values; without an entity id a new entity is created.
    /// </summary>
    public Change Set(string entityType, EntityValues values, int? entityId = null)
        => Append(new Change(LastSequence + 1, entityType, entityId ?? ++_lastEntityId, values));

    public Change Delete(string entityType, int entityId) => Append(new Change(LastSequence + 1, entityType, entityId, null));

    /// <summary>
    /// The entities of the type as their last change left them, deleted ones left out.
    /// </summary>
    public Change[] GetEntities(string entityType)
        => _changes.Where(a => a.EntityType == entityType).GroupBy(a => a.EntityId).Select(a => a.Last())
            .Where(a => a.Values != null).ToArray();

    private Change Append(Change change)
    {
        _changes.Add(change);
        return change;
    }
}
