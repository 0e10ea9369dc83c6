/*
 * One cache build: per-user and default contents plus the change-detector text; IsDirty marks it
 * for recheck.
 */
using System.Collections.Generic;

namespace Oblatix.CyveTor.Server.ClientSettings;

public record ClientSettingsCacheEntry(Dictionary<int, ClientSettingsCacheContent> UserSpecific, 
    ClientSettingsCacheContent EveryoneElse, string SerializedClientSettings)
{
    public bool IsDirty { get; set; }
};
