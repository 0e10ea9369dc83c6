using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Timelines.ViewProperties;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.EnvironmentDisplay;

/// <summary>
/// The environment whose settings the page edits for a device.
/// </summary>
public sealed record EnvironmentEditorPropertiesModel(string? EditorEnvironmentId)
{
    /// <summary>
    /// Null without editor properties; else the editor's environment, by default the device's own.
    /// </summary>
    public static EnvironmentEditorPropertiesModel? Create(string? environmentId, EnvironmentEditorProperties? editorProperties)
        => editorProperties == null ? null : new(editorProperties.EditorEnvironmentId ?? environmentId);
}
