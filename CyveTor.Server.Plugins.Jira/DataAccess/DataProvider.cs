/*
 * Routes Jira reads and writes to either a cloud or a server data-access API, picking one on every
 * call from a fresh settings snapshot, and shapes the results on the way through. Projects and
 * issues are de-duplicated by Id, and worklog date ranges are widened by one day on each side.
 * Issue retrieval first loads every project, then builds a JQL query limited to their keys. The
 * worklog-range lookup builds its query from dates alone. Deletion calls the server API directly
 * rather than going through the per-call choice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Multitenancy;
using CyveTor.Server.Plugins.Jira.DataAccess.Models;
using Microsoft.Extensions.Logging;
using CyveTor.Server.Plugins.Jira.Settings;
using Oblatix.CyveTor.Server;

namespace CyveTor.Server.Plugins.Jira.DataAccess;

public class DataProvider
{
    private readonly CloudDataAccessApi _cloudDataAccessApi;
    private readonly ServerDataAccessApi _serverDataAccessApi;    
    private readonly GlobalAppSettings _appSettings;
    private readonly IMultitenancySettings _multitenancySettings;
    private readonly IPluginSecretProtector _secretProtector;
    private readonly ILogger<DataProvider> _logger;

    public DataProvider(
        CloudDataAccessApi cloudDataAccessApi, 
        ServerDataAccessApi serverDataAccessApi,
        GlobalAppSettings appSettings, 
        IMultitenancySettings multitenancySettings,
        IPluginSecretProtector secretProtector, ILogger<DataProvider> logger)
    {
        _cloudDataAccessApi = cloudDataAccessApi;
        _serverDataAccessApi = serverDataAccessApi;
        _appSettings = appSettings;
        _multitenancySettings = multitenancySettings;
        _secretProtector = secretProtector;
        _logger = logger;
    }

    public Task<JiraUser?> GetUserDataAsync(string accessToken, string cloudId, CancellationToken cancellationToken = default)
    {
        return DataAccessApi().GetUserDataAsync(accessToken, cloudId, cancellationToken);
    }
        
    public Task<JiraUser?> GetUserDataByUserIdAsync(string accountId, CancellationToken cancellationToken)
    {
        return DataAccessApi().GetUserDataByUserIdAsync(accountId, cancellationToken);
    }

    public IAsyncEnumerable<Project> GetProjectsAsync(CancellationToken cancellationToken)
    {
        // DistinctBy keeps the first project seen for each Id and drops later ones with the same
        // Id.
        return DataAccessApi().GetProjectsAsync(cancellationToken).DistinctBy(p => p.Id);
    }

    public async IAsyncEnumerable<Worklog> GetWorklogsAsync(DateOnly from, DateOnly to, HashSet<string> issueKeys, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // Keys that are null, empty or whitespace are skipped. Each remaining key starts its own
        // request, and these run one after another.
        foreach (var issueKey in issueKeys.Where(x => !string.IsNullOrWhiteSpace(x)))
        {
            // The range is widened by one day on each side: a request for days 10 to 12 asks the
            // API for days 9 to 13.
            var worklogs = DataAccessApi().GetWorkLogsAsync(from.AddDays(-1), to.AddDays(1), issueKey, cancellationToken);
            await foreach (var worklog in worklogs.ConfigureAwait(false))
            {
                yield return worklog;
            }                    
        }
    }

    public async IAsyncEnumerable<Issue> GetIssuesAsync([EnumeratorCancellation] CancellationToken cancellationToken, string? relativeSince = null)
    {
        // All projects are loaded before the query is built, because the JQL lists every project
        // key.
        var projects = await GetProjectsAsync(cancellationToken).ToArrayAsync(cancellationToken).ConfigureAwait(false);
        var jql = JiraQueryBuilder(projects, relativeSinceInHours: relativeSince);

        // The builder returns null only when Jira settings are absent, and in that case the
        // sequence ends empty.
        if (jql == null)
        {
            yield break;
        }

        // Issues that repeat an Id already yielded are dropped.
        var issues = DataAccessApi().GetIssuesAsync(jql, cancellationToken).DistinctBy(i => i.Id).WithCancellation(cancellationToken).ConfigureAwait(false);
        await foreach (var issue in issues)
        {
            yield return issue;
        }
    }

    public async Task<Worklog?> CreateWorkLogAsync(Worklog worklog, int cyveTorUserId, TimeZoneInfo timeZoneInfo, CancellationToken cancellationToken)
    {
        var addWorklog = await DataAccessApi().CreateWorkLogAsync(worklog.IssueKey, worklog, cyveTorUserId, timeZoneInfo, cancellationToken).ConfigureAwait(false);

        if (addWorklog != null)
        {
            return addWorklog;
        }

        // A null result is accepted only when the configuration says cloud. A missing
        // configuration counts as not cloud, so that case throws.
        var settings = _appSettings.GetSnapshot().GetJiraConfiguration(_secretProtector);
        if (settings?.IsCloud ?? false)
        {
            return null;
        }

        throw new InvalidOperationException($"Failed to create worklog. Response was null.");
    }
        
    public async Task UpdateWorkLogAsync(Worklog worklog, int cyveTorUserId, TimeZoneInfo timeZoneInfo, CancellationToken cancellationToken)
    {
        // The update is keyed by Id, so a worklog without an Id is rejected before any call is
        // made.
        if (worklog.Id == null)
        {
            throw new ArgumentNullException(nameof(worklog.Id), "Cannot update worklog without Id");
        }
        await DataAccessApi().UpdateWorkLogAsync(worklog.IssueKey, worklog.Id.Value, worklog, cyveTorUserId, timeZoneInfo, cancellationToken).ConfigureAwait(false);
    }
        
    public async Task DeleteWorkLogAsync(string issueKey, int? worklogId, int cyveTorUserId, CancellationToken cancellationToken)
    {
        if (worklogId == null)
        {
            throw new ArgumentNullException(nameof(worklogId), "Cannot delete worklog without Id");
        }
            
        await _serverDataAccessApi.DeleteWorkLogAsync(issueKey, worklogId.Value, cyveTorUserId, cancellationToken).ConfigureAwait(false);
    }

    public async IAsyncEnumerable<string> GetIssueKeysWithWorklogsForRangeAsync(DateOnly from, DateOnly to, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // Passing null projects leaves out the project clause. The dates are widened by one day,
        // as in the worklog fetch.
        var jql = JiraQueryBuilder(null, from: from.AddDays(-1), to: to.AddDays(1));

        if (jql == null)
        {
            yield break;
        }

        var issues = DataAccessApi().GetIssuesAsync(jql, cancellationToken).ConfigureAwait(false);
        await foreach (var issue in issues)
        {
            yield return issue.Key;
        }
    }
        
    /// <summary>
    /// Joins the conditions with "and" and appends an ordering. For example, projects A and B with
    /// ShowResolved off give "project in ('A', 'B') and resolved is empty ORDER BY createdDate
    /// DESC". One of the two resolved clauses is always added, so the condition list is never
    /// empty.
    /// </summary>
    private string? JiraQueryBuilder(Project[]? projects, string? relativeSinceInHours = null, DateOnly? from = null, DateOnly? to = null)
    {
        var appSettings = _appSettings.GetSnapshot();
        var settings = appSettings.GetJiraSettings();

        if (settings == null)
        {
            _logger.LogInformation("Jira settings are not set");
            return null;
        }

        var conditions = new List<string>();

        if (projects != null && projects.Any())
        {
            // Aggregate needs a non-empty sequence, and the Any check above guarantees that.
            var projectsClause = "project in (" + projects.Select(c => $"'{c.Key}'").Aggregate((x, y) => $"{x}, {y}") + ")";
            conditions.Add(projectsClause);
        }

        if (relativeSinceInHours != null)
        {
            // The value is inserted verbatim inside double quotes.
            conditions.Add($"updated > \"{relativeSinceInHours}\"");
        }

        if (settings.ShowResolved)
        {
            // ShowResolved requires ResolvedWithinDays to be set; otherwise .Value throws. A value
            // of 14 yields "resolved >= -14d".
            conditions.Add($"(resolved is empty or resolved >= " +
                           $"-{settings.ResolvedWithinDays!.Value}d)");
        }
        else
        {
            conditions.Add($"resolved is empty");
        }

        if (from != null && to != null)
        {
            // Both "o" and "O" format a DateOnly as yyyy-MM-dd, so the two bounds look alike.
            var worklogDateClause = $"worklogDate >= {from:o} and worklogDate <= {to:O}";
            conditions.Add(worklogDateClause);
        }

        // The assignee filter applies only when multitenancy is enabled and AssignedOnly is set
        // together.
        if (_multitenancySettings.Enabled && settings.AssignedOnly)
        {
            var userDocument = appSettings.GetJiraUser(_secretProtector);
            conditions.Add($"assignee = '{userDocument.AccountId}'");
        }
            
        return (conditions.Any()
                   ? conditions.Aggregate((x, y) => $"{x} and {y}")
                   : string.Empty) + " ORDER BY createdDate DESC";
    }

    private IDataAccessApi DataAccessApi()
    {
        // The configuration passes through MustNotBeNull before IsCloud is read. Because it is
        // re-read on each call, a switch between cloud and server takes effect on the next call.
        return _appSettings.GetSnapshot().GetJiraConfiguration(_secretProtector).MustNotBeNull(nameof(_appSettings) + ".GetSnapshot().GetJiraConfiguration(_secretProtector)").IsCloud 
            ? _cloudDataAccessApi 
            : _serverDataAccessApi;
    }
}
