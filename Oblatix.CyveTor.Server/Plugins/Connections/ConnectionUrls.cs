namespace Oblatix.CyveTor.Server.Plugins.Connections;

/// <summary>
/// The addresses a plug-in's connection cards and forms point to: its API actions
/// (/ui-api/plugins/{pluginId}/{action}, where the plug-in's controller answers) and the pages of
/// the connections UI. Each loaded plug-in gets its own.
/// </summary>
public class ConnectionUrls(string pluginId)
{
    /// <summary>The administrator's list of plug-in configurations.</summary>
    public const string ConnectionsConfiguration = "/private/administration/connections";

    /// <summary>The user's own connections.</summary>
    public const string MyConnections = "/private/connections";

    public string ApiAction(string action) => $"/ui-api/plugins/{pluginId}/{action}";

    /// <summary>Starts the OAuth sign-in with the outside service.</summary>
    public string OAuthUri() => ApiAction("oauth");

    /// <summary>Where the outside service sends the browser back after the OAuth sign-in.</summary>
    public string RedirectUriEndpoint() => ApiAction("redirect");

    /// <summary>Saves a changed configuration after the administrator confirmed the warning.</summary>
    public string EditConfiguration() => ApiAction("edit");

    public string ConnectionsConfigurationForm(string form) => $"{ConnectionsConfiguration}/{pluginId}/{form}";

    public string MyConnectionsForm(string form) => $"{MyConnections}/{pluginId}/{form}";

    public string SyncReports() => ConnectionsConfigurationForm("reports");
}
