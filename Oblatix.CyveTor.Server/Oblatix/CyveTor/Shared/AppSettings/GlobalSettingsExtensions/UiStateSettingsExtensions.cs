using Oblatix.CyveTor.Shared.Display;

namespace Oblatix.CyveTor.Shared.AppSettings.GlobalSettingsExtensions;

/// <summary>
/// What the web UI keeps of its own state, usually per user.
/// </summary>
public static class UiStateSettingsExtensions
{
    /// <summary>
    /// "ui.noDataModalClosed": whether the user closed the no-data notice; false by default.
    /// </summary>
    public static bool GetNoDataModalClosed(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<bool?>("ui.noDataModalClosed") ?? false;

    /// <summary>
    /// "ui.isLeftMenuCollapsed"; false by default.
    /// </summary>
    public static bool GetIsLeftMenuCollapsed(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<bool?>("ui.isLeftMenuCollapsed") ?? false;

    public static void SetIsLeftMenuCollapsed(this IGlobalAppSettingsUpdater updater, bool isLeftMenuCollapsed)
        => updater.Update("ui.isLeftMenuCollapsed", isLeftMenuCollapsed);

    /// <summary>
    /// "ui.dayView"; null when never stored.
    /// </summary>
    public static DayViewSettings? GetDayViewSettings(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<DayViewSettings>("ui.dayView");
}
