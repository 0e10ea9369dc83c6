// Stand-in for Jira that the Jira plug-in calls: OAuth 2.0 (Cloud: /authorize, /oauth/token,
// /oauth/token/accessible-resources; Server: /rest/oauth2/latest/authorize and /token) and the REST
// API under / (Server) and /ex/jira/{cloudId} (Cloud): myself, user, projects, JQL search, worklogs.
// It answers from the projects, issues and users of a JSON data file and keeps the worklogs it gets.
// The account that signs in at /authorize is the one chosen with /login?user=ID (else the first).
// dotnet run --project stubs/Jira -- --urls http://localhost:5133 $PWD/stubs/Jira/jira.json
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace CyveTor.Stubs.Jira;

public static class JiraStub
{
    public static void Main(string[] args) => Build(args).Run();

    /// <summary>
    /// The last argument is the data file; the ones before it go to the web host (--urls).
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var store = new JiraStore(JsonSerializer.Deserialize<JiraData>(File.ReadAllText(args[^1]), JsonSerializerOptions.Web)!);
        var builder = WebApplication.CreateBuilder(args[..^1]);
        builder.Services.AddSingleton(store);
        var app = builder.Build();

        app.MapGet("/login", (string user, HttpResponse response) =>
        {
            response.Cookies.Append("jira-user", user);
            return $"Signed in as {user}";
        });
        foreach (var path in new[] { "/authorize", "/rest/oauth2/latest/authorize" })
            app.MapGet(path, (string client_id, string redirect_uri, string state, HttpRequest request) =>
            {
                // Unlike Jira, this stub shows no consent page and does not check redirect_uri
                // against a registered callback. It redirects at once with a code for the account
                // named in the jira-user cookie.
                if (client_id != store.Data.ClientId) return Results.BadRequest("Unknown client");
                var user = store.Data.Users.FirstOrDefault(a => a.AccountId == request.Cookies["jira-user"]) ?? store.Data.Users[0];
                var code = store.NewToken(store.Codes, (user, redirect_uri));
                return Results.Redirect($"{redirect_uri}{(redirect_uri.Contains('?') ? '&' : '?')}code={code}&state={Uri.EscapeDataString(state)}");
            });
        foreach (var path in new[] { "/oauth/token", "/rest/oauth2/latest/token" })
            app.MapPost(path, async (HttpRequest request) =>
            {
                var form = (await request.ReadFormAsync()).ToDictionary(a => a.Key, a => a.Value.ToString());
                if (form.GetValueOrDefault("client_id") != store.Data.ClientId || form.GetValueOrDefault("client_secret") != store.Data.ClientSecret)
                    return Results.Json(new { error = "invalid_client" }, statusCode: 401);
                JiraUser? user = null;
                if (form.GetValueOrDefault("grant_type") == "authorization_code" && store.Codes.TryRemove(form.GetValueOrDefault("code") ?? "", out var code)
                    && code.RedirectUri == form.GetValueOrDefault("redirect_uri"))
                    user = code.User;
                else if (form.GetValueOrDefault("grant_type") == "refresh_token")
                    user = store.RefreshTokens.TryRemove(form.GetValueOrDefault("refresh_token") ?? "", out var refreshUser) ? refreshUser : null;
                if (user is null) return Results.Json(new { error = "invalid_grant" }, statusCode: 400);
                // Tokens issued here never expire, although expires_in says 3600 seconds; Jira
                // rejects access tokens once their lifetime is over.
                return Results.Json(new Dictionary<string, object>
                {
                    ["access_token"] = store.NewToken(store.AccessTokens, user), ["refresh_token"] = store.NewToken(store.RefreshTokens, user),
                    ["expires_in"] = 3600, ["token_type"] = "Bearer"
                });
            });
        // scopes is always empty here, whereas Jira lists the scopes granted to the token.
        app.MapGet("/oauth/token/accessible-resources", (HttpRequest request) => store.GetUser(request) is null
            ? Results.Unauthorized()
            : Results.Json(new[] { new { id = store.Data.CloudId, name = "stub", url = $"{request.Scheme}://{request.Host}", scopes = Array.Empty<string>() } }));

        MapApi(app.MapGroup(""), store);
        MapApi(app.MapGroup("/ex/jira/{cloudId}").AddEndpointFilter(async (context, next) =>
            (string?)context.HttpContext.GetRouteValue("cloudId") == store.Data.CloudId ? await next(context) : Results.NotFound()), store);
        return app;
    }

    private static void MapApi(RouteGroupBuilder api, JiraStore store)
    {
        api.AddEndpointFilter(async (context, next) => store.GetUser(context.HttpContext.Request) is null ? Results.Unauthorized() : await next(context));
        api.MapGet("/rest/api/{v}/myself", (HttpRequest request) => UserJson(store.GetUser(request)!, true));
        api.MapGet("/rest/api/{v}/user", (string? accountId, string? key) =>
            store.Data.Users.FirstOrDefault(a => a.AccountId == (accountId ?? key)) is { } user ? Results.Json(UserJson(user, true)) : Results.NotFound());
        api.MapGet("/rest/api/2/project", () => store.Data.Projects.Select(a => new { a.Id, a.Key, a.Name, canBrowse = true }));
        api.MapGet("/rest/api/3/project/search", (HttpRequest request, int? startAt, int? maxResults) =>
        {
            var (start, max) = (startAt ?? 0, maxResults ?? 50);
            var isLast = start + max >= store.Data.Projects.Length;
            return new
            {
                startAt = start, maxResults = max, total = store.Data.Projects.Length, isLast,
                nextPage = isLast ? null : $"{request.Scheme}://{request.Host}{request.PathBase}{request.Path}?startAt={start + max}&maxResults={max}",
                values = store.Data.Projects.Skip(start).Take(max)
            };
        });
        api.MapPost("/rest/api/2/search", (JsonElement body) =>
        {
            var issues = store.Search(body.GetProperty("jql").GetString()!);
            // maxResults is required here, and leaving it out fails the request, whereas Jira
            // treats it as optional with a default of 50.
            var (start, max) = (body.TryGetProperty("startAt", out var s) ? s.GetInt32() : 0, Math.Min(body.GetProperty("maxResults").GetInt32(), 1000));
            return new { startAt = start, maxResults = max, total = issues.Length, issues = issues.Skip(start).Take(max).Select(IssueJson) };
        });
        api.MapPost("/rest/api/3/search/jql", (JsonElement body) =>
        {
            var issues = store.Search(body.GetProperty("jql").GetString()!);
            var start = body.TryGetProperty("nextPageToken", out var token) && token.ValueKind == JsonValueKind.String ? int.Parse(token.GetString()!) : 0;
            var max = Math.Min(body.GetProperty("maxResults").GetInt32(), 1000);
            return new { issues = issues.Skip(start).Take(max).Select(IssueJson), nextPageToken = start + max < issues.Length ? (start + max).ToString() : null };
        });
        api.MapGet("/rest/api/{v}/issue/{key}/worklog", (int v, string key, long? startedAfter, long? startedBefore, string? expand) =>
        {
            if (store.Data.Issues.All(a => a.Key != key)) return IssueNotFound();
            var worklogs = store.Worklogs.Values.Where(a => a.IssueKey == key
                && a.StartedAt.ToUnixTimeMilliseconds() >= (startedAfter ?? long.MinValue) && a.StartedAt.ToUnixTimeMilliseconds() <= (startedBefore ?? long.MaxValue))
                .OrderBy(a => a.Id).ToArray();
            // Unlike Jira, which pages worklogs by startAt and maxResults, this returns every
            // matching worklog at once.
            return Results.Json(new { startAt = 0, maxResults = worklogs.Length, total = worklogs.Length, worklogs = worklogs.Select(a => WorklogJson(a, v, expand == "properties")) });
        });
        api.MapPost("/rest/api/{v}/issue/{key}/worklog", (int v, string key, JsonElement body, HttpRequest request) =>
        {
            if (store.Data.Issues.All(a => a.Key != key)) return IssueNotFound();
            // Any signed-in account may add, change or delete any worklog here, while Jira first
            // checks the project's worklog permissions.
            var worklog = store.Write(new StoredWorklog(Interlocked.Increment(ref store.LastWorklogId), key, store.GetUser(request)!), body);
            return Results.Json(WorklogJson(worklog, v, true), statusCode: 201);
        });
        api.MapPut("/rest/api/{v}/issue/{key}/worklog/{id:int}", (int v, string key, int id, JsonElement body) =>
            store.Worklogs.TryGetValue(id, out var worklog) && worklog.IssueKey == key ? Results.Json(WorklogJson(store.Write(worklog, body), v, true)) : IssueNotFound());
        api.MapDelete("/rest/api/{v}/issue/{key}/worklog/{id:int}", (string key, int id) =>
            store.Worklogs.TryGetValue(id, out var worklog) && worklog.IssueKey == key && store.Worklogs.TryRemove(id, out _) ? Results.NoContent() : IssueNotFound());
    }

    private static IResult IssueNotFound() => Results.Json(new { errorMessages = new[] { "Issue does not exist or you do not have permission to see it." } }, statusCode: 404);

    private static object UserJson(JiraUser user, bool full) => full
        ? new { user.AccountId, key = user.AccountId, user.DisplayName, user.EmailAddress, user.TimeZone }
        : new { user.AccountId, key = user.AccountId, user.DisplayName };

    private static object IssueJson(JiraIssue issue) => new { issue.Id, issue.Key, fields = new { issue.Summary, project = new { key = issue.Project } } };

    /// <summary>
    /// API 3 gives the comment as a document, API 2 as text.
    /// </summary>
    private static object WorklogJson(StoredWorklog worklog, int apiVersion, bool withProperties) => new
    {
        id = worklog.Id.ToString(), author = UserJson(worklog.Author, false), worklog.Started, worklog.TimeSpentSeconds,
        comment = apiVersion >= 3 && worklog.Comment is not null
            ? new { type = "doc", version = 1, content = new[] { new { type = "paragraph", content = new[] { new { type = "text", text = worklog.Comment } } } } }
            : (object?)worklog.Comment,
        properties = withProperties ? worklog.Properties : null
    };
}

/// <summary>
/// The data file: the OAuth client, the Cloud site id, the accounts, projects and issues.
/// </summary>
public record JiraData(string ClientId, string ClientSecret, string CloudId, JiraUser[] Users, JiraProject[] Projects, JiraIssue[] Issues);

public record JiraUser(string AccountId, string DisplayName, string EmailAddress, string TimeZone);

public record JiraProject(string Id, string Key, string Name);

public record JiraIssue(string Id, string Key, string Summary, string Project, string? Assignee = null, DateTime? Resolved = null, DateTime? Updated = null);

/// <summary>
/// A worklog received; StartedAt is Started as a point in time.
/// </summary>
public record StoredWorklog(int Id, string IssueKey, JiraUser Author)
{
    public string? Comment { get; set; }
    public string Started { get; set; } = "";
    public DateTimeOffset StartedAt { get; set; }
    public int TimeSpentSeconds { get; set; }
    public JsonElement? Properties { get; set; }
}

/// <summary>
/// The data, the tokens handed out and the worklogs received.
/// </summary>
public class JiraStore(JiraData data)
{
    public JiraData Data { get; } = data;
    public ConcurrentDictionary<string, (JiraUser User, string RedirectUri)> Codes { get; } = new();
    public ConcurrentDictionary<string, JiraUser> AccessTokens { get; } = new();
    public ConcurrentDictionary<string, JiraUser> RefreshTokens { get; } = new();
    public ConcurrentDictionary<int, StoredWorklog> Worklogs { get; } = new();
    public int LastWorklogId = 10000;

    public string NewToken<T>(ConcurrentDictionary<string, T> tokens, T value)
    {
        var token = Guid.NewGuid().ToString("N");
        tokens[token] = value;
        return token;
    }

    public JiraUser? GetUser(HttpRequest request)
        => request.Headers.Authorization.ToString() is var header && header.StartsWith("Bearer ") ? AccessTokens.GetValueOrDefault(header[7..]) : null;

    /// <summary>
    /// Takes the comment, started and time spent given (a worklog changed keeps what is not given).
    /// </summary>
    public StoredWorklog Write(StoredWorklog worklog, JsonElement body)
    {
        if (body.TryGetProperty("comment", out var comment)) worklog.Comment = comment.ValueKind == JsonValueKind.String ? comment.GetString() : null;
        if (body.TryGetProperty("started", out var started))
        {
            worklog.Started = started.GetString()!;
            worklog.StartedAt = DateTimeOffset.Parse(Regex.Replace(worklog.Started, @"([+-]\d\d)(\d\d)$", "$1:$2"), CultureInfo.InvariantCulture);
        }
        if (body.TryGetProperty("timeSpentSeconds", out var seconds)) worklog.TimeSpentSeconds = seconds.GetInt32();
        if (body.TryGetProperty("properties", out var properties)) worklog.Properties = properties.Clone();
        Worklogs[worklog.Id] = worklog;
        return worklog;
    }

    /// <summary>
    /// The issues a JQL query finds: clauses joined by "and" (project in, resolved is empty or
    /// within days, updated since, worklogDate bounds, assignee), newest first; others are refused.
    /// </summary>
    public JiraIssue[] Search(string jql)
    {
        // Unlike Jira, the ORDER BY part is dropped and results always come in reverse file order.
        // A clause outside the few patterns in Clause gives a 400 error instead of being
        // evaluated.
        var filters = Regex.Split(Regex.Replace(jql, @"\s*ORDER BY .*$", "", RegexOptions.IgnoreCase), @"\s+and\s+", RegexOptions.IgnoreCase)
            .Where(a => a.Trim().Length > 0).Select(a => Clause(a.Trim())).ToArray();
        return Data.Issues.Where(issue => filters.All(filter => filter(issue))).Reverse().ToArray();
    }

    private Func<JiraIssue, bool> Clause(string clause)
    {
        Match m;
        if ((m = Regex.Match(clause, @"^project in \((.*)\)$")).Success)
        {
            var keys = Regex.Matches(m.Groups[1].Value, "'([^']*)'").Select(a => a.Groups[1].Value).ToHashSet();
            return issue => keys.Contains(issue.Project);
        }
        if (clause == "resolved is empty")
            return issue => issue.Resolved is null;
        if ((m = Regex.Match(clause, @"^\(resolved is empty or resolved >= -(\d+)d\)$")).Success)
            return issue => issue.Resolved is null || issue.Resolved >= DateTime.UtcNow.AddDays(-int.Parse(m.Groups[1].Value));
        if ((m = Regex.Match(clause, @"^updated > ""-(\d+)([dhm])""$")).Success)
        {
            var amount = int.Parse(m.Groups[1].Value);
            var since = DateTime.UtcNow - (m.Groups[2].Value switch { "d" => TimeSpan.FromDays(amount), "h" => TimeSpan.FromHours(amount), _ => TimeSpan.FromMinutes(amount) });
            return issue => (issue.Updated ?? DateTime.UtcNow) > since;
        }
        if ((m = Regex.Match(clause, @"^worklogDate (>=|<=) (\d{4}-\d\d-\d\d)$")).Success)
        {
            var date = DateOnly.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
            var after = m.Groups[1].Value == ">=";
            return issue => Worklogs.Values.Any(w => w.IssueKey == issue.Key && (after ? DateOnly.FromDateTime(w.StartedAt.DateTime) >= date : DateOnly.FromDateTime(w.StartedAt.DateTime) <= date));
        }
        if ((m = Regex.Match(clause, @"^assignee = '(.*)'$")).Success)
            return issue => issue.Assignee == m.Groups[1].Value;
        throw new BadHttpRequestException("JQL clause not supported: " + clause);
    }
}
