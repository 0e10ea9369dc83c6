namespace Oblatix.CyveTor.Server.ClientSettings;

public interface IClientSettingsCache
{
    /// <summary>
    /// The merged client settings of the user, with their ETag.
    /// </summary>
    ClientSettingsCacheContent Get(int userId);
}
