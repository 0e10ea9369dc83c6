/*
 * Converts a DayWorkType to DayWorkTypeModel by numeric cast, so both enums must keep matching
 * values.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Attendance;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.WorkDay;

public static class DayWorkTypeModelExtensions
{
    public static DayWorkTypeModel ToDayWorkTypeModel(this DayWorkType type) => (DayWorkTypeModel)type;
}
