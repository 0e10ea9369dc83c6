namespace CyveTor.Server.Plugins.FreshBooks.DataAccess.Models;

/// <summary>
/// A project, or a service of it; ordered by project, then service (the project itself first).
/// </summary>
public record ProjectServiceIdsKey(int ProjectId, int? ServiceId) : IComparable<ProjectServiceIdsKey>
{
    public int CompareTo(ProjectServiceIdsKey? other)
        => other is null ? 1 : ProjectId != other.ProjectId ? ProjectId.CompareTo(other.ProjectId) : Nullable.Compare(ServiceId, other.ServiceId);
}
