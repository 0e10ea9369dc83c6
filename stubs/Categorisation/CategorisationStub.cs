// Stand-in for the categorisation (WebCat) service that the server's
// CategoriesAutomaticAssignmentService calls (POST categorise with an X-Api-Key header and the
// applications' and web sites' keys; answers the category of each one it knows), answering from a
// JSON table of keys (application names, or a web site's host) and their categories:
// dotnet run --project stubs/Categorisation -- --urls http://localhost:5134 $PWD/stubs/Categorisation/categories.json
using System.Text.Json;

namespace CyveTor.Stubs.Categorisation;

public static class CategorisationStub
{
    public static void Main(string[] args) => Build(args).Run();

    /// <summary>
    /// The last argument is the table file; the ones before it go to the web host (--urls).
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var table = new Dictionary<string, string>(
            JsonSerializer.Deserialize<CategoryTable>(File.ReadAllText(args[^1]), JsonSerializerOptions.Web)!.Categories, StringComparer.OrdinalIgnoreCase);
        var app = WebApplication.CreateBuilder(args[..^1]).Build();
        app.MapPost("/categorise", (HttpRequest request, CategoriseRequest body) => string.IsNullOrEmpty(request.Headers["X-Api-Key"])
            ? Results.Unauthorized()
            : Results.Ok(body.Items.Select(item => (item, Category: Find(table, item))).Where(a => a.Category != null)
                .ToDictionary(a => a.item, a => a.Category)));
        return app;
    }

    /// <summary>
    /// The item's own row, else for a web address the row of its host or of a domain above it.
    /// </summary>
    private static string? Find(Dictionary<string, string> table, string item)
    {
        if (table.TryGetValue(item, out var category)) return category;
        if (!Uri.TryCreate(item, UriKind.Absolute, out var uri) || uri.Host == "") return null;
        var labels = uri.Host.Split('.');
        return Enumerable.Range(0, labels.Length).Select(i => table.GetValueOrDefault(string.Join('.', labels[i..]))).FirstOrDefault(a => a != null);
    }
}

/// <summary>
/// The table file: keys (application names, web site hosts) and their categories.
/// </summary>
public record CategoryTable(Dictionary<string, string> Categories);

public record CategoriseRequest(string[] Items);
