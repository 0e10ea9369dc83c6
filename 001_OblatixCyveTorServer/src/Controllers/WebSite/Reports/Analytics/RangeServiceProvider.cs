namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;

public class RangeServiceProvider
{
    public RangeService Create() => new();
}
