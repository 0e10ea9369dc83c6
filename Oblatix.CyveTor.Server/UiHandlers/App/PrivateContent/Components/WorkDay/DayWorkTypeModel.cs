namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.WorkDay;

/// <summary>
/// A day's kind as the pages show it.
/// </summary>
public enum DayWorkTypeModel
{
    WorkDay,
    Weekend,
    WorkFreeDay,
    AdditionalWorkDay,
}
