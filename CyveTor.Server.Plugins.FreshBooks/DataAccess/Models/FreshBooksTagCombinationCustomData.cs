namespace CyveTor.Server.Plugins.FreshBooks.DataAccess.Models;

/// <summary>
/// What a stored tag combination stands for: a project, or a service of it, and the project's members.
/// </summary>
public record FreshBooksTagCombinationCustomData(int ProjectId, int? ServiceId, int[]? MemberIds);
