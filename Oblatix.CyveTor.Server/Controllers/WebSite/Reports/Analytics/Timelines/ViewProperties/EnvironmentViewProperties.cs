namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Timelines.ViewProperties;

/// <summary>
/// How an environment is shown: its place, the translation key of its name (else the device's
/// name) and its editor properties; null for the defaults.
/// </summary>
public sealed record EnvironmentViewProperties(int? DisplayOrder, string? NameTranslationKey, EnvironmentEditorProperties? EditorProperties);
