// Stand-in for the web-mail relay that the server's WebMailSender posts to (the "mailing.url"
// setting, e.g. http://localhost:5135/mails): it takes each mail's JSON (from, recipients with
// their to addresses, subject, contents, attachments), keeps it as one JSON file in the folder
// given, and lists the mails kept (optionally those to one address) over HTTP:
// dotnet run --project stubs/MailRelay -- --urls http://localhost:5135 /tmp/mails
using System.Text.Json;

namespace CyveTor.Stubs.MailRelay;

public static class MailRelayStub
{
    public static void Main(string[] args) => Build(args).Run();

    /// <summary>
    /// The last argument is the mail folder (made if missing); the ones before it go to the web
    /// host (--urls).
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var folder = Directory.CreateDirectory(args[^1]).FullName;
        var app = WebApplication.CreateBuilder(args[..^1]).Build();
        app.MapPost("/mails", async (JsonElement mail) =>
        {
            if (!mail.TryGetProperty("recipients", out var recipients) || recipients.GetArrayLength() == 0)
                return Results.BadRequest("A mail needs recipients.");
            var id = $"{DateTime.UtcNow:yyyyMMddHHmmssfff}-{Guid.NewGuid():N}";
            await File.WriteAllTextAsync(Path.Combine(folder, id + ".json"), mail.GetRawText());
            return Results.Accepted(null, new { id });
        });
        app.MapGet("/mails", (string? to) => Directory.GetFiles(folder, "*.json").Order()
            .Select(file => new { id = Path.GetFileNameWithoutExtension(file), mail = JsonDocument.Parse(File.ReadAllText(file)).RootElement })
            .Where(a => to == null || a.mail.GetProperty("recipients").EnumerateArray()
                .Any(r => r.GetProperty("to").EnumerateArray().Any(t => string.Equals(t.GetProperty("email").GetString(), to, StringComparison.OrdinalIgnoreCase)))));
        return app;
    }
}
