/*
 * Declares the Jira operations the plug-in needs: the signed-in user, a user looked up by id,
 * projects, worklogs of an issue, their creation, update and deletion, and JQL issue searches.
 * Cloud and Server implement it, so callers stay the same for both.
 */
using CyveTor.Server.Plugins.Jira.DataAccess.Models;

namespace CyveTor.Server.Plugins.Jira.DataAccess;

/// <summary>
/// Jira's REST API, Cloud (<see cref="CloudDataAccessApi"/>) or Server (<see cref="ServerDataAccessApi"/>).
/// </summary>
public interface IDataAccessApi
{
    Task<JiraUser?> GetUserDataAsync(string accessToken, string cloudId, CancellationToken cancellationToken);

    Task<JiraUser?> GetUserDataByUserIdAsync(string userId, CancellationToken cancellationToken);

    IAsyncEnumerable<Project> GetProjectsAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Worklogs of one issue within the from and to dates, streamed as they are read.
    /// </summary>
    IAsyncEnumerable<Worklog> GetWorkLogsAsync(DateOnly from, DateOnly to, string issueKey, CancellationToken cancellationToken);

    Task<Worklog?> CreateWorkLogAsync(string issueKey, Worklog worklog, int cyveTorUserId, TimeZoneInfo timeZoneInfo, CancellationToken cancellationToken);

    Task<string?> UpdateWorkLogAsync(string issueKey, int worklogId, Worklog worklog, int cyveTorUserId, TimeZoneInfo timeZoneInfo, CancellationToken cancellationToken);

    Task DeleteWorkLogAsync(string issueKey, int worklogId, int cyveTorUserId, CancellationToken cancellationToken);

    IAsyncEnumerable<Issue> GetIssuesAsync(string jql, CancellationToken cancellationToken);
}
