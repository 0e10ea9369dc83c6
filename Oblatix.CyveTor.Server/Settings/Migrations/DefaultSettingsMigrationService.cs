using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Oblatix.CyveTor.Server.ClientSettings;
using Oblatix.CyveTor.Server.ClientSettings.Dto;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Settings.Migrations;

/// <summary>
/// Stores the default client settings while none are stored: the global defaults and one enabled
/// profile for everyone, in the camelCase JSON the desktop clients read.
/// </summary>
public class DefaultSettingsMigrationService(GlobalAppSettings appSettings)
{
    private static readonly JsonSerializerSettings ClientJsonSettings = new()
    {
        NullValueHandling = NullValueHandling.Ignore,
        ContractResolver = new CamelCasePropertyNamesContractResolver()
    };

    public async Task MigrateAsync(CancellationToken cancellationToken)
    {
        using var updater = await appSettings.GetUpdaterForGlobalScopeAsync(cancellationToken).ConfigureAwait(false);
        if (updater.Get<ClientSettings.ClientSettings>("clientSettings") is not null) return;

        var everyone = new ClientSettingsProfile(Guid.NewGuid().ToString(), "Everyone", null,
            JsonConvert.SerializeObject(ClientSettingsDto.CreateDefaultEveryone(), ClientJsonSettings), true);
        updater.SetClientSettings(new ClientSettings.ClientSettings(null, true,
            JsonConvert.SerializeObject(ClientSettingsDto.CreateDefaultGlobal(), ClientJsonSettings), [everyone]));
        await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
    }
}
