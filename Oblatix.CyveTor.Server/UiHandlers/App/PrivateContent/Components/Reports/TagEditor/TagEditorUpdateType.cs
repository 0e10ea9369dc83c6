namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.TagEditor;

/// <summary>
/// What a tag editor change applies to: a tag (group) or a tag combination (group list).
/// </summary>
public enum TagEditorUpdateType
{
    Group,
    GroupList
}
