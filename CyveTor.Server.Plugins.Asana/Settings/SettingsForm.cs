namespace CyveTor.Server.Plugins.Asana.Settings;

/// <summary>
/// The settings form as sent, by its field ids.
/// </summary>
public class SettingsForm
{
    public string? SelectedWorkspace { get; set; }

    public bool? ShowClosed { get; set; }

    public int? ClosedWithinDays { get; set; }

    public bool Assigned { get; set; }

    public string? StartingTags { get; set; }
}
