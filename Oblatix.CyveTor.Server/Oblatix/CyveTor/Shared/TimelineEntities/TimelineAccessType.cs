namespace Oblatix.CyveTor.Shared.TimelineEntities;

/// <summary>
/// What a caller wants to do with a timeline; a user may always do it to its own timelines.
/// </summary>
public enum TimelineAccessType
{
    EditContent
}
