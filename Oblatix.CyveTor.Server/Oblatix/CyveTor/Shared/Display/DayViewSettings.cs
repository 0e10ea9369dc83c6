namespace Oblatix.CyveTor.Shared.Display;

/// <summary>
/// How the day view selects on its timeline and to how many minutes a selection snaps.
/// </summary>
public class DayViewSettings
{
    public TimelineSelectionType TimelineSelectionType { get; set; }

    public int TimeSnapInMinutes { get; set; }
}
