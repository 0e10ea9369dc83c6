namespace Oblatix.CyveTor.Server.Workplaces;

/// <summary>
/// A day's time in the office and working remotely.
/// </summary>
public sealed record DayWorkplaceSummary(DateOnly Date, DayWorkplaceTime? Office, DayWorkplaceTime? Remote);
