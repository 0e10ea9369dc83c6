/*
 * Lists the edits the tag editor can apply to a tag.
 */
namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.TagEditor;

public enum TagEditorOperation
{
    Delete,
    Rename,
    ChangeColor
}
