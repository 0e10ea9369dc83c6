namespace CyveTor.Server.Plugins.Asana.Settings;

/// <summary>
/// Which tasks are offered as tags: the workspace's open ones, those closed within the days given
/// when ShowClosed is set, only those assigned to the tenant's Asana user when AssignedOnly is set
/// (with multitenancy), each after the starting tags.
/// </summary>
public record AsanaSettings(string? SelectedWorkspaceId, bool? ShowClosed, int? ClosedWithinDays, bool AssignedOnly, string[]? StartingTags);
