using Oblatix.CyveTor.Server.ClientSettings;
using Oblatix.CyveTor.Server.ClientSettings.Dto;

namespace Oblatix.CyveTor.Shared.AppSettings;

public static class ClientSettingsSettingsExtensions
{
    /// <summary>
    /// "clientSettings": the desktop clients' global settings and profiles; none by default.
    /// </summary>
    public static ClientSettings GetClientSettings(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<ClientSettings>("clientSettings") ?? new ClientSettings(null, false, null, null);

    public static void SetClientSettings(this IGlobalAppSettingsUpdater updater, ClientSettings clientSettings)
        => updater.Update("clientSettings", clientSettings);

    /// <summary>
    /// "deploymentContent": the settings file handed to new desktop clients; none by default.
    /// </summary>
    public static DeploymentFileDto? GetDeploymentContent(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<DeploymentFileDto>("deploymentContent");
}
