using Oblatix.CyveTor.Server.TranslationServices;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.General.Models;

/// <summary>
/// A time zone to choose; a null id is the system's own.
/// </summary>
public sealed record TimeZoneViewModel(string? IanaId, string DisplayName)
{
    public static TimeZoneViewModel SystemDefault(Translation translation)
        => new(null, translation.Mapper["settings.general.systemDefaultTimeZone"]);
}
