namespace Oblatix.CyveTor.Shared.Screenshots.Settings;

/// <summary>
/// The server's screenshot settings ("screenshots"): taken or not, where they are kept (null: the
/// default folder), the size limit per device folder, for how many days, and whether the server's
/// settings apply over the clients' own.
/// </summary>
public sealed record ScreenshotsSettings(bool Enabled, string? Dir, int? MaxEnvironmentDirSize, int? KeepDays, bool ServerManaged);
