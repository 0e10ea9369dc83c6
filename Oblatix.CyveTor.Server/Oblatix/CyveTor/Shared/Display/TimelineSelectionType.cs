namespace Oblatix.CyveTor.Shared.Display;

/// <summary>
/// What a selection on the day view's timeline picks.
/// </summary>
public enum TimelineSelectionType
{
    Untagged,
}
