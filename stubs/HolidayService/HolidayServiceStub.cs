// Stand-in for the public-holiday service that the server's WorkFreeDaysHttpClient calls
// (GET countries, GET workfreedays/{countryCode}?fromYear&toYear), answering from a JSON data file:
// dotnet run --project stubs/HolidayService -- --urls http://localhost:5130 $PWD/stubs/HolidayService/holidays.json
using System.Text.Json;

namespace CyveTor.Stubs.HolidayService;

public static class HolidayServiceStub
{
    public static void Main(string[] args) => Build(args).Run();

    /// <summary>
    /// The last argument is the data file; the ones before it go to the web host (--urls).
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var data = JsonSerializer.Deserialize<HolidayData>(File.ReadAllText(args[^1]), JsonSerializerOptions.Web)!;
        var app = WebApplication.CreateBuilder(args[..^1]).Build();
        app.MapGet("/countries", () => data.Countries.Select(a => new { a.Name, a.CountryCode }));
        app.MapGet("/workfreedays/{countryCode}", (string countryCode, int fromYear, int toYear) =>
            data.Countries.FirstOrDefault(a => a.CountryCode.Equals(countryCode, StringComparison.OrdinalIgnoreCase)) is { } country
                ? Results.Ok(country.Days.Where(a => a.Key >= fromYear && a.Key <= toYear).SelectMany(a => a.Value).OrderBy(a => a.Date))
                : Results.NotFound());
        return app;
    }
}

/// <summary>
/// The data file: the countries, each with its public holidays by year.
/// </summary>
public record HolidayData(Country[] Countries);

public record Country(string Name, string CountryCode, Dictionary<int, Holiday[]> Days);

public record Holiday(DateOnly Date, string Name);
