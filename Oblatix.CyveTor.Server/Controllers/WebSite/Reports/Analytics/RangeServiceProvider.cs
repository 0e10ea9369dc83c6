using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;

public class RangeServiceProvider(GlobalAppSettings appSettings)
{
    /// <summary>
    /// The calendar of the present work-free and additional work days.
    /// </summary>
    public RangeService Create()
    {
        var snapshot = appSettings.GetSnapshot();
        return new(snapshot.GetWorkFreeDays(), snapshot.GetAdditionalWorkDays());
    }
}
