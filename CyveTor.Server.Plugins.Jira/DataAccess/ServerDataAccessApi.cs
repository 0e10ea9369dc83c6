/*
 * Reads and writes Jira Server REST API v2 data by building request paths and JSON bodies, sending
 * them through the injected DataAccessApiSender, and turning the returned JSON strings into users,
 * projects, work logs and issues. Every method makes one request except the issue search, which
 * pages through results. Work log writes pass the CyveTor user id to the sender, the current-user
 * lookup passes an access token, and the remaining reads pass neither. A missing response is
 * handled per method: user and project reads throw, work log and issue reads end with no items,
 * and creating a work log returns null.
 */
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Shared.Json;
using Oblatix.CyveTor.Shared.Time;
using CyveTor.Server.Plugins.Jira.DataAccess.Models;

namespace CyveTor.Server.Plugins.Jira.DataAccess;

public class ServerDataAccessApi : IDataAccessApi
{
	private readonly DataAccessApiSender _dataAccessApiSender;

	public ServerDataAccessApi(DataAccessApiSender dataAccessApiSender)
	{
		_dataAccessApiSender = dataAccessApiSender;
	}

	public async Task<JiraUser?> GetUserDataAsync(string accessToken, string cloudId, CancellationToken cancellationToken)
	{
		// https://developer.atlassian.com/server/jira/platform/rest/v10011/api-group-myself/#api-group-myself
		var jsonString = await _dataAccessApiSender
			.SendAsync(HttpMethod.Get, "/rest/api/2/myself", cancellationToken, accessToken)
			.ConfigureAwait(false);
		if (jsonString == null)
		{
			throw new HttpRequestException("No response from Jira");
		}

		// If the body deserializes to null, for example the literal JSON null, the raw response
		// text is put into the thrown exception's message.
		return JsonSerializer.Deserialize<JiraUserDto>(jsonString, JsonOptions.Default) is { } userDto
			? JiraUserDto.ToJiraUser(userDto)
			: throw new HttpRequestException($"Could not parse user from {jsonString}");
	}

	/// <summary>
	/// The user is looked up by the key query parameter. Uri.EscapeDataString keeps characters such
	/// as &amp; or spaces in userId from breaking the query string.
	/// </summary>
	public async Task<JiraUser?> GetUserDataByUserIdAsync(string userId, CancellationToken cancellationToken)
	{
		// https://developer.atlassian.com/server/jira/platform/rest-apis/#user-find-user
		var jsonString = await _dataAccessApiSender
			.SendAsync(HttpMethod.Get, $"/rest/api/2/user?key={Uri.EscapeDataString(userId)}", cancellationToken)
			.ConfigureAwait(false);
		if (jsonString == null)
		{
			throw new HttpRequestException("No response from Jira");
		}

		return JsonSerializer.Deserialize<JiraUserDto>(jsonString, JsonOptions.Default) is { } userDto
			? JiraUserDto.ToJiraUser(userDto)
			: throw new HttpRequestException($"Could not parse user from {jsonString}");
	}

	public async IAsyncEnumerable<Project> GetProjectsAsync([EnumeratorCancellation] CancellationToken cancellationToken)
	{
		var jsonString = await _dataAccessApiSender
			.SendAsync(HttpMethod.Get, $"/rest/api/2/project", cancellationToken)
			.ConfigureAwait(false);
		if (jsonString == null)
		{
			throw new HttpRequestException("No response from Jira");
		}

		// A body that deserializes to null ends the stream with no projects. ToProject returns
		// null only for a null list element, and the ! only silences the nullable warning.
		if (JsonSerializer.Deserialize<List<ServerProjectDto>>(jsonString, JsonOptions.Default) is {} projectDtos)
		{
			foreach (var project in projectDtos.Select(ServerProjectDto.ToProject))
			{
				yield return project!;
			}
		}
	}

	public async IAsyncEnumerable<Worklog> GetWorkLogsAsync(DateOnly from, DateOnly to, string issueKey, [EnumeratorCancellation] CancellationToken cancellationToken)
	{
		// The date range is sent as Unix milliseconds: from the start of the first day to the start
		// of the day after the last, so the last day's work logs are included.
		var jsonString = await _dataAccessApiSender.SendAsync(
			HttpMethod.Get,
			$"/rest/api/2/issue/{issueKey}/worklog?" +
			$"startedAfter={from.ToDateTime().ToUnixTimeMilliseconds()}&" +
			$"startedBefore={to.AddDays(1).ToDateTime().ToUnixTimeMilliseconds()}&expand=properties",
			cancellationToken
		).ConfigureAwait(false);

		// Unlike the user and project reads, a missing response here gives an empty stream instead
		// of an exception.
		if (jsonString == null)
		{
			yield break;
		}

		if (JsonSerializer.Deserialize<JiraServerWorklogsResponse>(jsonString, JsonOptions.Default)?.Worklogs is not {} worklogs)
		{
			yield break;
		}

		foreach (var worklog in worklogs)
		{
			yield return ServerWorklogDto.ToWorklog(worklog, issueKey);
		}
	}

	public async Task<Worklog?> CreateWorkLogAsync(string issueKey, Worklog worklog, int cyveTorUserId, TimeZoneInfo timeZoneInfo, CancellationToken cancellationToken)
	{
		var body = JsonContent.Create(CreateServerWorklogRequestBody.CreateFromWorklog(worklog, timeZoneInfo), options: JsonOptions.Default);
		var jsonString = await _dataAccessApiSender.SendAsync(
			HttpMethod.Post,
			$"/rest/api/2/issue/{issueKey}/worklog",
			cancellationToken,
			content: body,
			cyveTorUserId: cyveTorUserId
		).ConfigureAwait(false);
		// NotFoundResponse is a constant string that the sender returns, so it is matched by value
		// before any attempt to parse the body as JSON.
		return jsonString switch
		{
			null => null,
			DataAccessApiSender.NotFoundResponse => throw new NotFoundException($"Could not found issue {issueKey}"),
			_ => JsonSerializer.Deserialize<ServerWorklogDto>(jsonString, JsonOptions.Default) is {} serverWorklogDto
				? ServerWorklogDto.ToWorklog(serverWorklogDto, issueKey)
				: throw new HttpRequestException($"Could not parse worklog from {jsonString}")
		};
	}

	/// <summary>
	/// The response text is returned unparsed and left to the caller to interpret.
	/// </summary>
	public async Task<string?> UpdateWorkLogAsync(string issueKey, int worklogId, Worklog worklog, int cyveTorUserId, TimeZoneInfo timeZoneInfo, CancellationToken cancellationToken)
	{
		var body = JsonContent.Create(CreateServerWorklogRequestBody.CreateFromWorklog(worklog, timeZoneInfo), options: JsonOptions.Default);
		return await _dataAccessApiSender.SendAsync(
			HttpMethod.Put,
			$"/rest/api/2/issue/{issueKey}/worklog/{worklogId}",
			cancellationToken,
			content: body,
			cyveTorUserId: cyveTorUserId
		).ConfigureAwait(false);
	}

	/// <summary>
	/// Whatever the sender returns is discarded.
	/// </summary>
	public async Task DeleteWorkLogAsync(string issueKey, int worklogId, int cyveTorUserId, CancellationToken cancellationToken)
	{
		await _dataAccessApiSender.SendAsync(
			HttpMethod.Delete,
			$"/rest/api/2/issue/{issueKey}/worklog/{worklogId}",
			cancellationToken,
			cyveTorUserId: cyveTorUserId
		).ConfigureAwait(false);
	}

	public async IAsyncEnumerable<Issue> GetIssuesAsync(string jql, [EnumeratorCancellation] CancellationToken cancellationToken)
	{
		// https://developer.atlassian.com/server/jira/platform/rest-apis/#searching-for-issues-using-jql-post
		const int pageSize = 1000;
		// Pages are counted before the check at the loop's end, so with pages <= maxPages the loop
		// stops once pages reaches 101, which allows at most 101 requests.
		const int maxPages = 100;
		// The search asks only for the summary, project and assignee fields.
		var jiraServerJqlRequest = new JiraServerJqlRequest(0, pageSize, jql, [
			IssueFieldsKeys.Summary,
			IssueFieldsKeys.Project,
			IssueFieldsKeys.Assignee
		]);
		var total = 0;
		var count = 0;
		var pages = 0;

		while (true)
		{
			// The with expression copies the record with a new offset. The first request starts at
			// 0.
			jiraServerJqlRequest = jiraServerJqlRequest with {StartAt = count};
			var issueResponse = await _dataAccessApiSender
				.SendAsync(
					HttpMethod.Post,
					"/rest/api/2/search",
					cancellationToken,
					content: JsonContent.Create(jiraServerJqlRequest, options: JsonOptions.Default)
				).ConfigureAwait(false) is { } jsonString
				? JsonSerializer.Deserialize<JiraServerJqlResponse>(jsonString, JsonOptions.Default)
				: null;
			
			// A missing or unparsable page stops the search, and issues from earlier pages have
			// already been yielded.
			if (issueResponse == null)
			{
				yield break;
			}

			total = issueResponse.Total;
			// The offset grows by the server's MaxResults, not by how many issues came back. For
			// example, with total 2500 and MaxResults 1000, count goes 1000, 2000, 3000, so three
			// requests are made.
			count += issueResponse.MaxResults;
			pages++;
			
			foreach (var issue in issueResponse.Issues.Select(IssueDto.ToIssue))
			{
				yield return issue!;
			}
			
			if (!(count < total && pages <= maxPages))
			{
				yield break;
			}
		}
	}

	/// <summary>
	/// Maps the project JSON returned by the server onto the shared Project model.
	/// </summary>
	private record ServerProjectDto(string Id, string Name, string Key, bool CanBrowse)
	{
		public static Project? ToProject(ServerProjectDto? dto)
		{
			return dto == null
				? null
				: new Project(dto.Id, dto.Name, dto.Key, dto.CanBrowse);
		}
	}
}
