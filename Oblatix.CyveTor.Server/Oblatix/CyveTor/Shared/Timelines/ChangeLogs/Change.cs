namespace Oblatix.CyveTor.Shared.Timelines.ChangeLogs;

/// <summary>
/// One entry of a timeline's change log: the entity's values as set by the change, or null when the
/// change deleted the entity.
/// </summary>
public sealed record Change(long Sequence, string EntityType, int EntityId, EntityValues? Values);
