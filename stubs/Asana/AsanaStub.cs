// Stand-in for Asana (app.asana.com) as the asana plug-in calls it: the OAuth authorize/token pair
// (/-/oauth_authorize, /-/oauth_token) and the API's workspaces, projects and tasks (/api/1.0, a
// Bearer token it issued), paged with limit/offset and next_page.uri, tasks filtered by
// completed_since; answering from a JSON data file:
// dotnet run --project stubs/Asana -- --urls http://localhost:5132 $PWD/stubs/Asana/asana.json
// GET /-/login?email=... signs the browser in to the stand-in as that user (else the first one).
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json;

namespace CyveTor.Stubs.Asana;

public static class AsanaStub
{
    public static void Main(string[] args) => Build(args).Run();

    /// <summary>
    /// The last argument is the data file; the ones before it go to the web host (--urls).
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var data = JsonSerializer.Deserialize<AsanaData>(File.ReadAllText(args[^1]), JsonSerializerOptions.Web)!;
        var codes = new ConcurrentDictionary<string, (AsanaUser User, string RedirectUri)>();
        var refreshTokens = new ConcurrentDictionary<string, AsanaUser>();
        var accessTokens = new ConcurrentDictionary<string, AsanaUser>();
        var app = WebApplication.CreateBuilder(args[..^1]).Build();

        app.MapGet("/-/login", (string email, HttpResponse response) => response.Cookies.Append("asana_user", email));
        app.MapGet("/-/oauth_authorize", (string client_id, string redirect_uri, string state, HttpRequest request) =>
        {
            if (client_id != data.ClientId) return Results.BadRequest(new { error = "invalid_client" });
            var email = request.Cookies["asana_user"];
            var user = data.Users.FirstOrDefault(a => a.Email == email) ?? data.Users[0];
            var code = Guid.NewGuid().ToString("N");
            codes[code] = (user, redirect_uri);
            return Results.Redirect($"{redirect_uri}?code={code}&state={Uri.EscapeDataString(state)}");
        });
        app.MapPost("/-/oauth_token", (HttpRequest request) =>
        {
            var form = request.Form;
            if (form["client_id"] != data.ClientId || form["client_secret"] != data.ClientSecret)
                return Results.Json(new { error = "invalid_client" }, statusCode: 401);
            AsanaUser? user = null;
            string? refreshToken = null;
            if (form["grant_type"] == "authorization_code" && codes.TryRemove(form["code"].ToString(), out var grant) && grant.RedirectUri == form["redirect_uri"])
                refreshTokens[refreshToken = Guid.NewGuid().ToString("N")] = user = grant.User;
            else if (form["grant_type"] == "refresh_token")
                refreshTokens.TryGetValue(form["refresh_token"].ToString(), out user);
            if (user is null) return Results.BadRequest(new { error = "invalid_grant" });
            var accessToken = Guid.NewGuid().ToString("N");
            accessTokens[accessToken] = user;
            return Results.Json(new Dictionary<string, object?>
            {
                ["access_token"] = accessToken, ["token_type"] = "bearer", ["expires_in"] = 3600, ["refresh_token"] = refreshToken,
                ["data"] = new { id = long.Parse(user.Gid), gid = user.Gid, name = user.Name, email = user.Email }
            });
        });

        var api = app.MapGroup("/api/1.0").AddEndpointFilter((context, next) =>
            accessTokens.ContainsKey(context.HttpContext.Request.Headers.Authorization.ToString().Replace("Bearer ", ""))
                ? next(context)
                : ValueTask.FromResult<object?>(Results.Json(new { errors = new[] { new { message = "Not Authorized" } } }, statusCode: 401)));
        api.MapGet("/workspaces", (HttpRequest request) => Page(request, data.Workspaces.Select(a => new { a.Gid, a.Name })));
        api.MapGet("/workspaces/{gid}/projects", (string gid, HttpRequest request) =>
            data.Workspaces.FirstOrDefault(a => a.Gid == gid) is { } workspace
                ? Page(request, workspace.Projects.Select(a => new { a.Gid, a.Name }))
                : Results.NotFound());
        api.MapGet("/projects/{gid}/tasks", (string gid, string? completed_since, HttpRequest request) =>
        {
            var project = data.Workspaces.SelectMany(a => a.Projects).FirstOrDefault(a => a.Gid == gid);
            if (project is null) return Results.NotFound();
            var completedSince = completed_since is null ? (DateTime?)null
                : DateTime.Parse(completed_since, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
            return Page(request, project.Tasks
                .Where(a => completedSince is null || a.CompletedAt is null || a.CompletedAt >= completedSince)
                .Select(a => new { a.Gid, a.Name, Assignee = a.Assignee is null ? null : new { Gid = a.Assignee } }));
        });
        return app;

        // One page from "offset" (an index), "limit" long (else the data file's page size), with
        // the next page's link while more follow.
        IResult Page<T>(HttpRequest request, IEnumerable<T> items)
        {
            var offset = int.TryParse(request.Query["offset"], out var o) ? o : 0;
            var limit = int.TryParse(request.Query["limit"], out var l) ? l : data.PageSize;
            var all = items.ToArray();
            var query = request.Query.Where(a => a.Key != "offset").Select(a => $"{a.Key}={Uri.EscapeDataString(a.Value.ToString())}")
                .Append($"offset={offset + limit}");
            var next = offset + limit < all.Length
                ? new { offset = (offset + limit).ToString(), path = request.Path.Value, uri = $"{request.Scheme}://{request.Host}{request.Path}?{string.Join("&", query)}" }
                : null;
            return Results.Json(new { data = all.Skip(offset).Take(limit), next_page = next }, JsonSerializerOptions.Web);
        }
    }
}

/// <summary>
/// The data file: the OAuth app, the users who may sign in, the page size and the workspaces with
/// their projects and tasks.
/// </summary>
public record AsanaData(string ClientId, string ClientSecret, AsanaUser[] Users, AsanaWorkspace[] Workspaces, int PageSize = 100);

public record AsanaUser(string Gid, string Name, string Email);

public record AsanaWorkspace(string Gid, string Name, AsanaProject[] Projects);

public record AsanaProject(string Gid, string Name, AsanaTask[] Tasks);

/// <summary>A task; Assignee is a user's gid, CompletedAt null while it is open.</summary>
public record AsanaTask(string Gid, string Name, string? Assignee, DateTime? CompletedAt);
