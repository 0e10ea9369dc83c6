namespace Oblatix.CyveTor.Shared.Timelines.ChangeLogs;

/// <summary>
/// The kinds of entities of a timeline: folders hold groups, a group list is a combination of
/// groups (a tag combination), an activity is time spent on a group or group list.
/// </summary>
public static class EntityTypes
{
    public const string Folder = "Folder";
    public const string Group = "Group";
    public const string GroupList = "GroupList";
    public const string Activity = "Activity";
}
