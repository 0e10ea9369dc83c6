namespace Oblatix.CyveTor.Shared.Timelines;

/// <summary>
/// A change of a timeline's change log by its sequence.
/// </summary>
public sealed record ChangeId(long Sequence);
