using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Shared.Workplaces.Settings;

public static class WorkplaceSettingsExtensions
{
    /// <summary>
    /// The whole "workplace" section as stored, null when unset.
    /// </summary>
    public static JToken? GetAllWorkplaceSettings(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<JToken>("workplace");
}
