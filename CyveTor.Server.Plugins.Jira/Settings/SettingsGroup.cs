namespace CyveTor.Server.Plugins.Jira.Settings;

/// <summary>
/// The "plugins.jira" settings group; the client secret and refresh tokens are kept encrypted.
/// </summary>
public class SettingsGroup
{
    public Configuration? Configuration { get; set; }

    public AdminUser? AdminUser { get; set; }

    public JiraUserDocument? User { get; set; }

    public JiraSettings? Settings { get; set; }

    public DateOnly? SyncStartDate { get; set; }
}
