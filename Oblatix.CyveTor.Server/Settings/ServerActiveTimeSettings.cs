namespace Oblatix.CyveTor.Server.Settings;

/// <summary>
/// "workTime.activeTime": where work time comes from.
/// </summary>
public sealed record ServerActiveTimeSettings(ActiveTimeSource Source);
