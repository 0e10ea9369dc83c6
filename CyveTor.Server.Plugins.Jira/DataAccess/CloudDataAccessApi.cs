/*
 * Wraps the Jira Cloud REST API for user lookups, project and issue listing, and work log reading,
 * creation, update and deletion, sending every request through the injected DataAccessApiSender
 * and deserializing its string replies with the shared JSON options. A null reply means Jira did
 * not answer and mostly becomes an HttpRequestException, while the sender's NotFoundResponse
 * marker quietly ends reads or becomes a NotFoundException on create. The listing methods are
 * async iterators that fetch page after page and yield converted models as each page arrives. Only
 * the user lookup by token passes an access token and cloud id, the work log writes pass a CyveTor
 * user id, and the rest pass neither.
 */
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Shared.Json;
using Oblatix.CyveTor.Shared.Time;
using CyveTor.Server.Plugins.Jira.DataAccess.Models;

namespace CyveTor.Server.Plugins.Jira.DataAccess;

public class CloudDataAccessApi(DataAccessApiSender dataAccessApiSender) : IDataAccessApi
{
    public async Task<JiraUser> GetUserDataAsync(string accessToken, string cloudId, CancellationToken cancellationToken)
    {
        // The token and cloud id are passed explicitly because /myself describes whichever account
        // owns that token.
        var accountDataJson = await dataAccessApiSender.SendAsync(HttpMethod.Get, "/rest/api/3/myself", cancellationToken, accessToken, cloudId).ConfigureAwait(false);
        if (accountDataJson is null) throw new HttpRequestException("No response from Jira");

        var jiraUserDto = JsonSerializer.Deserialize<JiraUserDto>(accountDataJson, JsonOptions.Default);
        // A body that deserializes to null, such as a JSON null, is reported with the raw reply
        // text in the exception.
        return jiraUserDto is not null ? JiraUserDto.ToJiraUser(jiraUserDto) : throw new HttpRequestException("Could not parse user from " + accountDataJson);
    }

    public async Task<JiraUser> GetUserDataByUserIdAsync(string accountId, CancellationToken cancellationToken)
    {
        // The same lookup as above, but by account id and without a token or cloud id.
        var accountDataJson = await dataAccessApiSender.SendAsync(HttpMethod.Get, "/rest/api/3/user?accountId=" + accountId, cancellationToken).ConfigureAwait(false);
        if (accountDataJson is null) throw new HttpRequestException("No response from Jira");

        // The switch does the same null check as the token-based lookup: a parsed DTO is
        // converted, otherwise the raw reply is reported.
        var jiraUser = JsonSerializer.Deserialize<JiraUserDto>(accountDataJson, JsonOptions.Default) switch
                       {
                           var user when user is not null => JiraUserDto.ToJiraUser(user),
                           _ => throw new HttpRequestException("Could not parse user from " + accountDataJson)
                       };

        return jiraUser;
    }

    public async IAsyncEnumerable<Project> GetProjectsAsync([EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // Only the first request uses this fixed path; later ones use the path cut from the
        // previous page's next-page link.
        string? uri = "/rest/api/3/project/search";
        do
        {
            // For example, a next-page link ending in /rest/api/3/project/search?startAt=50 is
            // sent as just that path.
            var projectsJson = await dataAccessApiSender.SendAsync(HttpMethod.Get, uri, cancellationToken).ConfigureAwait(false);
            if (projectsJson is null) throw new HttpRequestException("No response from Jira");

            var jiraResponse = JsonSerializer.Deserialize<JiraResponse<ProjectDto>>(projectsJson, JsonOptions.Default);
            // An unparseable page ends enumeration without error, unlike a missing reply, which
            // throws.
            if (jiraResponse is null) yield break;

            // The next page link's path (from "/rest/" on) is followed until the response reports the last page; a null link
            // also ends the loop.
            uri = jiraResponse.IsLast ? null : jiraResponse.NextPage?[jiraResponse.NextPage.IndexOf("/rest/", StringComparison.Ordinal)..];

            var projects = jiraResponse.Values;
            // The page's projects are yielded only after the next URI has been worked out, so
            // enumeration can stop cleanly at any item.
            for (var i = 0; i < projects.Length; i++)
            {
                var project = projects[i];
                yield return ProjectDto.ToProject(project);
            }
        } while (uri is not null);
    }

    /// <summary>
    /// Lists work logs on one issue started on the days between the two dates, converted to Unix milliseconds.
    /// Entries are returned only if one of their properties marks them as created by CyveTor.
    /// </summary>
    public async IAsyncEnumerable<Worklog> GetWorkLogsAsync(DateOnly from, DateOnly to, string? issueKey, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // Passing the day after to as the upper bound makes the whole last day count: asking from
        // Monday to Monday means after Monday's start and before Tuesday's start.
        var url = $"/rest/api/3/issue/{issueKey}/worklog?startedAfter={new DateTimeOffset(from.ToDateTime()).ToUnixTimeMilliseconds()}&startedBefore={new DateTimeOffset(to.AddDays(1).ToDateTime()).ToUnixTimeMilliseconds()}&expand=properties";

        var workLogsJson = await dataAccessApiSender.SendAsync(HttpMethod.Get, url, cancellationToken).ConfigureAwait(false);
        // A reply that matches NotFoundResponse yields nothing instead of throwing.
        if (workLogsJson is null || workLogsJson == DataAccessApiSender.NotFoundResponse) yield break;

        var jiraCloudWorklogsResponse = JsonSerializer.Deserialize<JiraCloudWorklogsResponse>(workLogsJson, JsonOptions.Default);
        if (jiraCloudWorklogsResponse?.Worklogs is null) yield break;

        var worklogs = jiraCloudWorklogsResponse.Worklogs;
        for (var i = 0; i < worklogs.Length; i++)
        {
            var worklog = worklogs[i];
            // Entries without properties cannot be identified as CyveTor entries, so they are
            // always skipped.
            if (worklog.Properties is null || worklog.Properties.Any(x => x.IsCyveTorSource()) is false) continue;

            // Every entry that reaches this point is a CyveTor entry, so it is marked as
            // updatable.
            yield return CloudWorklogDto.ToWorklog(worklog, issueKey!, canUpdate: true);
        }
    }

    public async Task<Worklog> CreateWorkLogAsync(string issueKey, Worklog worklog, int cyveTorUserId, TimeZoneInfo timeZoneInfo, CancellationToken cancellationToken)
    {
        // The request body is built from the work log in the caller's time zone.
        var createWorklogRequestBody = CreateCloudWorklogRequestBody.CreateFromWorklog(worklog, timeZoneInfo);
        // Creation and updates use API version 2 (a text comment), while reads and deletes use version 3.
        var createWorklogResponseJson = await dataAccessApiSender.SendAsync(HttpMethod.Post, "/rest/api/2/issue/" + issueKey + "/worklog", cancellationToken, content: JsonContent.Create(createWorklogRequestBody, options: JsonOptions.Default), cyveTorUserId: cyveTorUserId).ConfigureAwait(false);
        // The not-found check comes first, so a missing issue surfaces as a NotFoundException
        // rather than as a missing reply.
        if (createWorklogResponseJson == DataAccessApiSender.NotFoundResponse) throw new NotFoundException($"Could not found issue {issueKey}");
        if (createWorklogResponseJson is null) throw new HttpRequestException("No response from Jira");

        var createWorklogResponse = JsonSerializer.Deserialize<CloudWorklogDto>(createWorklogResponseJson, JsonOptions.Default);
        if (createWorklogResponse is null) throw new HttpRequestException("Could not parse worklog from " + createWorklogResponseJson);

        return CloudWorklogDto.ToWorklog(createWorklogResponse, issueKey, canUpdate: true);
    }

    /// <summary>
    /// The raw reply string is returned unparsed; null means no reply, and the caller must
    /// interpret anything else.
    /// </summary>
    public async Task<string?> UpdateWorkLogAsync(string issueKey, int worklogId, Worklog worklog, int cyveTorUserId, TimeZoneInfo timeZoneInfo, CancellationToken cancellationToken)
    {
        var createWorklogRequestBody = CreateCloudWorklogRequestBody.CreateFromWorklog(worklog, timeZoneInfo);
        return await dataAccessApiSender.SendAsync(HttpMethod.Put, $"/rest/api/2/issue/{issueKey}/worklog/{worklogId}", cancellationToken, content: JsonContent.Create(createWorklogRequestBody, options: JsonOptions.Default), cyveTorUserId: cyveTorUserId).ConfigureAwait(false);
    }

    public async Task DeleteWorkLogAsync(string issueKey, int worklogId, int cyveTorUserId, CancellationToken cancellationToken)
    {
        // The reply is discarded, so this method gives the caller no sign of a missing work log.
        await dataAccessApiSender.SendAsync(HttpMethod.Delete, $"/rest/api/3/issue/{issueKey}/worklog/{worklogId}", cancellationToken, cyveTorUserId: cyveTorUserId).ConfigureAwait(false);
    }

    public async IAsyncEnumerable<Issue> GetIssuesAsync(string jql, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // Each page asks for up to 1000 issues and only the summary, project and assignee fields.
        var request = new JiraCloudJqlRequest(Jql: jql, MaxResults: 1000, Fields: [IssueFieldsKeys.Summary, IssueFieldsKeys.Project, IssueFieldsKeys.Assignee]);

        string? nextPage = null;
        var pages = 0;
        do
        {
            // The first request carries a null token; each later one copies the record with the
            // token from the previous reply.
            request = request with { NextPageToken = nextPage };

            var issuesJson = await dataAccessApiSender.SendAsync(HttpMethod.Post, "/rest/api/3/search/jql", cancellationToken, content: JsonContent.Create(request, options: JsonOptions.Default)).ConfigureAwait(false);
            // A missing or not-found reply ends enumeration silently, keeping issues already
            // yielded.
            if (issuesJson is null || issuesJson == DataAccessApiSender.NotFoundResponse) break;

            var jiraCloudJqlResponse = JsonSerializer.Deserialize<JiraCloudJqlResponse>(issuesJson, JsonOptions.Default);
            if (jiraCloudJqlResponse is null) break;

            nextPage = jiraCloudJqlResponse.NextPageToken;
            // The loop runs while pages is at most 100, so after the 100th page it fetches one
            // more and stops at 101 pages, up to 101,000 issues.
            pages += 1;

            var issues = jiraCloudJqlResponse.Issues.Select(IssueDto.ToIssue);
            foreach (var issue in issues)
            {
                yield return issue;
            }
        } while (nextPage is not null && pages <= 100);
    }
}
