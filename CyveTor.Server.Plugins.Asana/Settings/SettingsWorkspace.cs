using CyveTor.Server.Plugins.Asana.DataAccess.Models;

namespace CyveTor.Server.Plugins.Asana.Settings;

/// <summary>
/// A workspace offered in the settings form, checked when it is the selected one.
/// </summary>
public record SettingsWorkspace(string Id, string Name, bool IsChecked)
{
    public static SettingsWorkspace CreateFromWorkspace(WorkspaceDto workspace) => new(workspace.Id, workspace.Name, false);
}
