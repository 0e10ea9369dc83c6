/*
 * Holds raw client settings JSON for the global scope and for each profile, and turns either one
 * into a ClientSettingsDto.
 */
using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Server.ClientSettings.Dto;
using Newtonsoft.Json;

namespace Oblatix.CyveTor.Server.ClientSettings;

public record ClientSettings(string Content, bool Enabled, string Global, IReadOnlyList<ClientSettingsProfile> Profiles)
{
    public ClientSettingsDto DeserializeGlobal()
    {
        return Deserialize(Global);
    }

    public ClientSettingsDto DeserializeProfile(string id)
    {
        return Deserialize(Profiles?.FirstOrDefault(p => p.Id == id)?.Content);
    }

    /// <summary>
    /// Null content, as from null Profiles or an unknown profile id, yields a default DTO instead
    /// of failing.
    /// </summary>
    private ClientSettingsDto Deserialize(string content)
    {
        if (content != null)
        {
            return JsonConvert.DeserializeObject<ClientSettingsDto>(content);
        }

        return new ClientSettingsDto();
    }
}
