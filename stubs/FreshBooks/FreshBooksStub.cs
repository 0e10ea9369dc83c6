// Stand-in for the FreshBooks API that the FreshBooks plug-in calls (its address is the setting
// "plugins.freshBooks.ApiUrl"): the OAuth token endpoint (authorization code or refresh token, each
// refresh token good once), the connected user with its business, projects with their services and
// members (paged, updated_since; update, delete), clients (paged) and time entries (paged, by
// started_from/started_to; create, update, delete). The API answers only to the access tokens it
// issued. Data comes from a JSON file (see freshbooks.json) and is kept in memory:
// dotnet run --project stubs/FreshBooks -- --urls http://localhost:5131 $PWD/stubs/FreshBooks/freshbooks.json
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CyveTor.Stubs.FreshBooks;

public static class FreshBooksStub
{
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower };

    public static void Main(string[] args) => Build(args).Run();

    /// <summary>
    /// The last argument is the data file; the ones before it go to the web host (--urls).
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var data = JsonSerializer.Deserialize<FreshBooksData>(File.ReadAllText(args[^1]), Json)!;
        var builder = WebApplication.CreateBuilder(args[..^1]);
        builder.Services.ConfigureHttpJsonOptions(a => a.SerializerOptions.PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower);
        var app = builder.Build();
        var refreshTokens = new ConcurrentDictionary<string, bool>();
        var accessTokens = new ConcurrentDictionary<string, bool>();

        app.Use(async (context, next) =>
        {
            if (context.Request.Path.StartsWithSegments("/auth/oauth") || accessTokens.ContainsKey(context.Request.Headers.Authorization.ToString().Replace("Bearer ", "")))
                await next();
            else
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        });
        app.MapPost("/auth/oauth/token", (TokenRequest request) =>
        {
            if (request.ClientId != data.ClientId || request.ClientSecret != data.ClientSecret
                || (request.GrantType == "refresh_token" ? !refreshTokens.TryRemove(request.RefreshToken ?? "", out _) : string.IsNullOrEmpty(request.Code)))
                return Results.BadRequest(new { error = "invalid_grant" });
            var (accessToken, refreshToken) = (Guid.NewGuid().ToString("N"), Guid.NewGuid().ToString("N"));
            accessTokens[accessToken] = refreshTokens[refreshToken] = true;
            return Results.Ok(new { access_token = accessToken, token_type = "Bearer", expires_in = 43200, refresh_token = refreshToken });
        });
        app.MapGet("/auth/api/v1/users/me", () => new
        {
            response = new { id = data.User.Id, email = data.User.Email, business_memberships = new[] { new { business = new { id = data.User.BusinessId, account_id = data.User.AccountId } } } }
        });

        var business = app.MapGroup("/projects/business/{businessId:int}").AddEndpointFilter(ForBusiness(data));
        business.MapGet("/projects", (int? page, int? per_page, DateTime? updated_since) =>
        {
            lock (data) return Page(data.Projects.Where(a => updated_since == null || a.UpdatedAt >= updated_since), "projects", page, per_page);
        });
        business.MapPut("/project/{id:int}", (int id, JsonObject body) =>
        {
            lock (data)
            {
                var project = data.Projects.Find(a => a.Id == id);
                if (project == null) return Results.NotFound();
                project.Title = (string?)body["project"]?["title"] ?? project.Title;
                project.UpdatedAt = DateTime.UtcNow;
                return Results.Ok(new { project });
            }
        });
        business.MapDelete("/project/{id:int}", (int id) =>
        {
            lock (data) return data.Projects.RemoveAll(a => a.Id == id) > 0 ? Results.NoContent() : Results.NotFound();
        });

        app.MapGet("/accounting/account/{accountId}/users/clients", (string accountId, int? page, int? per_page) =>
        {
            if (accountId != data.User.AccountId) return Results.NotFound();
            lock (data) return Results.Ok(new { response = new { result = Page(data.Clients, "clients", page, per_page) } });
        });

        var timeEntries = app.MapGroup("/timetracking/business/{businessId:int}/time_entries").AddEndpointFilter(ForBusiness(data));
        timeEntries.MapGet("", (int? page, int? per_page, DateTime? started_from, DateTime? started_to) =>
        {
            lock (data)
                return Page(data.TimeEntries.Where(a => (started_from == null || a.StartedAt >= started_from) && (started_to == null || a.StartedAt <= started_to)),
                    "time_entries", page, per_page);
        });
        timeEntries.MapPost("", (TimeEntryBody body) =>
        {
            lock (data)
            {
                var timeEntry = body.TimeEntry with { Id = data.TimeEntries.Select(a => a.Id).DefaultIfEmpty(100).Max() + 1 };
                data.TimeEntries.Add(timeEntry);
                return new TimeEntryBody(timeEntry);
            }
        });
        timeEntries.MapPut("/{id:int}", (int id, TimeEntryBody body) =>
        {
            lock (data)
            {
                var index = data.TimeEntries.FindIndex(a => a.Id == id);
                if (index < 0) return Results.NotFound();
                data.TimeEntries[index] = body.TimeEntry with { Id = id };
                return Results.Ok(new TimeEntryBody(data.TimeEntries[index]));
            }
        });
        timeEntries.MapDelete("/{id:int}", (int id) =>
        {
            lock (data) return data.TimeEntries.RemoveAll(a => a.Id == id) > 0 ? Results.NoContent() : Results.NotFound();
        });
        return app;
    }

    /// <summary>
    /// Only the connected user's business is found.
    /// </summary>
    private static Func<EndpointFilterInvocationContext, EndpointFilterDelegate, ValueTask<object?>> ForBusiness(FreshBooksData data)
        => async (context, next) => context.HttpContext.Request.RouteValues["businessId"]?.ToString() == data.User.BusinessId.ToString()
            ? await next(context)
            : Results.NotFound();

    /// <summary>
    /// One page (from 1, 15 items unless per_page says otherwise) under the name, with the paging
    /// FreshBooks gives: as "meta" for the projects and time entries, beside the items for clients.
    /// </summary>
    private static Dictionary<string, object> Page<T>(IEnumerable<T> items, string name, int? page, int? perPage)
    {
        var all = items.ToArray();
        var (number, size) = (page ?? 1, perPage ?? 15);
        var meta = new Dictionary<string, object> { ["page"] = number, ["pages"] = Math.Max(1, (all.Length + size - 1) / size), ["per_page"] = size, ["total"] = all.Length };
        var result = new Dictionary<string, object> { [name] = all.Skip((number - 1) * size).Take(size).ToArray() };
        if (name == "clients")
            foreach (var (key, value) in meta) result[key] = value;
        else
            result["meta"] = meta;
        return result;
    }
}

/// <summary>
/// The data file: the OAuth app's credentials, the user who connects, projects, clients and time
/// entries.
/// </summary>
public record FreshBooksData(string ClientId, string ClientSecret, FreshBooksUser User, List<Project> Projects, List<Client> Clients, List<TimeEntry> TimeEntries);

public record FreshBooksUser(int Id, string Email, int BusinessId, string AccountId);

public class Project
{
    public int Id { get; set; }
    public string Title { get; set; } = "";
    public int? ClientId { get; set; }
    public Service[] Services { get; set; } = [];
    public Member[] Members { get; set; } = [];
    public DateTime UpdatedAt { get; set; }
}

public record Service(int Id, string Name);

public record Member(int Id, string Email);

public record Client(int Id, string? Organization, string? Fname, string? Lname);

public record TimeEntry(int Id, int IdentityId, int ProjectId, int? ServiceId, DateTime StartedAt, int Duration, bool Billable, string? Note, bool IsLogged);

public record TimeEntryBody(TimeEntry TimeEntry);

public record TokenRequest(string GrantType, string? Code, string? RefreshToken, string ClientId, string ClientSecret, string? RedirectUri);
