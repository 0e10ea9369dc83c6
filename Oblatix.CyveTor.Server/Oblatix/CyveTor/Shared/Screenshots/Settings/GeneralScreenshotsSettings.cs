namespace Oblatix.CyveTor.Shared.Screenshots.Settings;

/// <summary>
/// What the web UI needs of the screenshot settings.
/// </summary>
public sealed record GeneralScreenshotsSettings(bool Enabled);
