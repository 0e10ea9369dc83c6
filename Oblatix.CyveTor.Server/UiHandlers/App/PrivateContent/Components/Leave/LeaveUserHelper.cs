namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Leave;

public static class LeaveUserHelper
{
    /// <summary>
    /// An archived user is listed only with leaves or when the list is expanded.
    /// </summary>
    public static bool ShouldDisplayUser(bool isArchived, bool isExpanded, bool isUserWithLeaves)
        => !isArchived || isExpanded || isUserWithLeaves;
}
