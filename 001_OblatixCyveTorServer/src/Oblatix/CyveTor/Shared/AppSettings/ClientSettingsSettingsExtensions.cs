using Oblatix.CyveTor.Server.ClientSettings;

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
}
