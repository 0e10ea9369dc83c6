namespace Oblatix.CyveTor.Server.Settings;

/// <summary>
/// The hours a user is expected to work in a work day.
/// </summary>
public sealed record WorkTimeExpectedWorkHours(bool Enabled, double Hours);
