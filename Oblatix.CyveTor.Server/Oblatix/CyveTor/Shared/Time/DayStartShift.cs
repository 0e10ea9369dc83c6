namespace Oblatix.CyveTor.Shared.Time;

/// <summary>
/// The hour at which a day starts; 0 is midnight.
/// </summary>
public readonly record struct DayStartShift(int Hours);
