/*
 * Queries the remote work-free days service with JSON over HTTP and maps the responses into
 * WorkFreeDaysCountry and WorkDayWithName values. The base URL is read from a fresh settings
 * snapshot on every call. The nested record types give the shape of the JSON items. A null JSON
 * body becomes an empty array.
 */
using System.Net.Http.Json;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.WorkFreeDays;

public record WorkFreeDaysCountry(string Name, string CountryCode)
{
    public static WorkFreeDaysCountry Create(string name, string countryCode) => new(name, countryCode);
}

public class WorkFreeDaysHttpClient
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly GlobalAppSettings _globalAppSettings;
    private const string DefaultUrl = "https://workfreedays.example";

    public WorkFreeDaysHttpClient(IHttpClientFactory httpClientFactory, GlobalAppSettings globalAppSettings)
    {
        _httpClientFactory = httpClientFactory;
        _globalAppSettings = globalAppSettings;
    }

    /// <summary>
    /// The code's address unless the settings give another.
    /// </summary>
    private string Url => _globalAppSettings.GetSnapshot().GetWorkFreeDaysServiceUrl() ?? DefaultUrl;

    public async Task<WorkFreeDaysCountry[]> GetCountries(CancellationToken cancellationToken)
    {
        // A new client comes from the factory for each call and is disposed when the method
        // returns.
        using var httpClient = _httpClientFactory.CreateClient();
        var countries = await httpClient.GetFromJsonAsync<WorkFreeDayCountryModel[]>($"{Url}/countries", cancellationToken);
        return countries == null ? [] : countries.Select(a => WorkFreeDaysCountry.Create(a.Name, a.CountryCode)).ToArray();
    }

    public async Task<WorkDayWithName[]> GetWorkFreeDaysForYearsRange(int fromYear, int toYear, string countryCode, CancellationToken cancellationToken)
    {
        using var httpClient = _httpClientFactory.CreateClient();
        // GetFromJsonAsync throws on a non-success status code, so a failed request throws rather
        // than returning an empty array.
        var workFreeDays = await httpClient.GetFromJsonAsync<WorkFreeDayModel[]>($"{Url}/workfreedays/{countryCode}?fromYear={fromYear}&toYear={toYear}", cancellationToken);
        return workFreeDays == null ? [] : workFreeDays.Select(a => WorkDayWithName.Create(a.Date, a.Name)).ToArray();
    }

    /// <summary>
    /// JSON property names are matched case-insensitively under the web defaults that
    /// System.Net.Http.Json applies.
    /// </summary>
    public record WorkFreeDayModel(DateTime Date, string Name);
    public record WorkFreeDayCountryModel(string Name, string CountryCode);
}
