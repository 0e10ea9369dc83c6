namespace Oblatix.CyveTor.Server.Settings;

/// <summary>
/// The time of day a user is expected to be at work.
/// </summary>
public sealed record WorkTimeRequiredPresence(bool Enabled, TimeOnly StartTimeOfDay, TimeOnly EndTimeOfDay);
