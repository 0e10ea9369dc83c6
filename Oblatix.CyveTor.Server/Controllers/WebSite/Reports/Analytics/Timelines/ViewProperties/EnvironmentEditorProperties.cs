namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Timelines.ViewProperties;

/// <summary>
/// The environment whose device order and visibility settings an environment's view uses.
/// </summary>
public sealed record EnvironmentEditorProperties(string? EditorEnvironmentId);
