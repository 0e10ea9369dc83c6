// Stand-in for the Scoro API v2 that the Scoro plug-in's DataAccessApi calls: POST
// api/v2/{tasks|projects|timeEntries}/list (filtered and paged), timeEntries/modify[/{id}],
// timeEntries/delete/{id} and userAuth/modify (a user's sign-in), answering from a JSON data file
// (the company account id, the API key, the users with their passwords, projects, tasks, time
// entries) and keeping the time entries in memory:
// dotnet run --project stubs/Scoro -- --urls http://localhost:5140 $PWD/stubs/Scoro/scoro.json
using System.Globalization;
using System.Text.Json.Nodes;

namespace CyveTor.Stubs.Scoro;

public static class ScoroStub
{
    public static void Main(string[] args) => Build(args).Run();

    /// <summary>
    /// The last argument is the data file; the ones before it go to the web host (--urls).
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var data = JsonNode.Parse(File.ReadAllText(args[^1]))!.AsObject();
        var app = WebApplication.CreateBuilder(args[..^1]).Build();

        // The company's API key.
        bool SignedIn(JsonObject body) => Text(body["company_account_id"]) == Text(data["company_account_id"]) && Text(body["apiKey"]) == Text(data["api_key"]);

        app.MapPost("/api/v2/userAuth/modify", (JsonObject body) =>
        {
            lock (data)
            {
                var user = data["users"]!.AsArray().FirstOrDefault(a => Text(a!["username"]) == Text(body["username"]) && Text(a!["password"]) == Text(body["password"]));
                if (user is null || Text(body["company_account_id"]) != Text(data["company_account_id"]))
                    return Answer(401, null);
                return Answer(200, new JsonObject { ["token"] = Guid.NewGuid().ToString("N"), ["user_id"] = user["user_id"]!.DeepClone() });
            }
        });

        app.MapPost("/api/v2/{module}/list", (string module, JsonObject body) =>
        {
            if (!SignedIn(body))
                return Answer(401, null);
            lock (data)
            {
                if (data[module == "timeEntries" ? "time_entries" : module] is not JsonArray items)
                    return Answer(404, null);
                var page = (int?)body["page"] ?? 1;
                var perPage = (int?)body["per_page"] ?? 10;
                return Answer(200, new JsonArray(items.Where(a => Matches(a!, body["filter"] as JsonObject))
                    .Skip((page - 1) * perPage).Take(perPage).Select(a => a!.DeepClone()).ToArray()));
            }
        });

        // Without an id a new entry; with one, the entry's fields the request gives are changed.
        app.MapPost("/api/v2/timeEntries/modify/{id:int?}", (int? id, JsonObject body) =>
        {
            if (!SignedIn(body))
                return Answer(401, null);
            lock (data)
            {
                var entries = data["time_entries"]!.AsArray();
                var entry = id is null ? new JsonObject { ["time_entry_id"] = entries.Select(a => (int)a!["time_entry_id"]!).DefaultIfEmpty().Max() + 1 }
                    : entries.FirstOrDefault(a => (int)a!["time_entry_id"]! == id)?.AsObject();
                if (entry is null)
                    return Answer(404, null);
                if (id is null)
                    entries.Add(entry);
                foreach (var (key, value) in body["request"]!.AsObject())
                    entry[key] = value?.DeepClone();
                return Answer(200, entry.DeepClone());
            }
        });

        app.MapPost("/api/v2/timeEntries/delete/{id:int}", (int id, JsonObject body) =>
        {
            if (!SignedIn(body))
                return Answer(401, null);
            lock (data)
            {
                var entries = data["time_entries"]!.AsArray();
                var entry = entries.FirstOrDefault(a => (int)a!["time_entry_id"]! == id);
                return entry is null ? Answer(404, null) : Answer(200, entries.Remove(entry));
            }
        });
        return app;
    }

    /// <summary>
    /// Each filter field must match: one of a list of values, a time within {from, to} (to not
    /// included), or a value.
    /// </summary>
    private static bool Matches(JsonNode item, JsonObject? filter) => filter is null || filter.All(a => a.Value switch
    {
        null => true,
        JsonArray values => values.Any(b => Text(b) == Text(item[a.Key])),
        JsonObject range => Text(item[a.Key]) is { } value && Time(value) is var time
            && (Text(range["from"]) is not { } from || time >= Time(from)) && (Text(range["to"]) is not { } to || time < Time(to)),
        var value => Text(value) == Text(item[a.Key])
    });

    private static DateTime Time(string text) => DateTime.Parse(text, CultureInfo.InvariantCulture);

    private static string? Text(JsonNode? node) => node is JsonValue value ? value.TryGetValue<string>(out var text) ? text : value.ToJsonString() : null;

    private static IResult Answer(int statusCode, JsonNode? data)
        => Results.Json(new JsonObject { ["status"] = statusCode == 200 ? "OK" : "ERROR", ["statusCode"] = statusCode, ["data"] = data }, statusCode: statusCode);
}
