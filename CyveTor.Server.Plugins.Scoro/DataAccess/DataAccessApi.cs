/*
 * Wraps the Scoro calls the plugin needs in three layers. Public methods build a module path and
 * filter, and ListAsync adds paging. SendAsync adds the configured company id and API key, and
 * PostAsync adds the language, builds the address, posts JSON and unwraps the answer's data.
 * AuthenticateAsync and TestApiKeyAuthentication skip SendAsync and supply their own credentials.
 * Configuration is read from a fresh settings snapshot on each call.
 */
using System.Net.Http.Json;
using System.Text.Json;
using CyveTor.Server.Plugins.Scoro.DataAccess.Models;
using CyveTor.Server.Plugins.Scoro.Settings;
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Json;

namespace CyveTor.Server.Plugins.Scoro.DataAccess;

/// <summary>
/// Scoro's API v2: each call is a POST to {address}/api/v2/{module}/{action} with the company
/// account id and the API key (or a user's sign-in) in the body; lists are read a page at a time,
/// a page past the last one being empty.
/// </summary>
public class DataAccessApi(IHttpClientFactory httpClientFactory, GlobalAppSettings appSettings, IPluginSecretProtector secretProtector)
{
    private const string DefaultUrl = "https://{0}.scoro.com";
    /// <summary>
    /// Sent as per_page on every list call.
    /// </summary>
    private const int PageSize = 100;

    /// <summary>
    /// Snake case maps DTO properties such as EventId to event_id. Dictionary keys in request
    /// bodies are written as given, because PropertyNamingPolicy does not apply to them.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new(JsonOptions.Default)
    {
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        Converters = { new DurationJsonConverter() }
    };

    /// <summary>
    /// The tasks with these names.
    /// </summary>
    public Task<ScoroTaskDto[]> GetTasksByNamesAsync(string[] names, int page, CancellationToken cancellationToken)
        => ListAsync<ScoroTaskDto>("tasks", new { event_name = names }, page, cancellationToken);

    /// <summary>
    /// The tasks completed on or after the day.
    /// </summary>
    public Task<ScoroTaskDto[]> GetCompletedTasksAsync(DateOnly? completedAfter, int page, CancellationToken cancellationToken)
        => ListAsync<ScoroTaskDto>("tasks", new { is_completed = true, datetime_completed = new { from = completedAfter } }, page, cancellationToken);

    /// <summary>
    /// No date limit, so every open task is paged through.
    /// </summary>
    public Task<ScoroTaskDto[]> GetNotCompletedTasksAsync(int page, CancellationToken cancellationToken)
        => ListAsync<ScoroTaskDto>("tasks", new { is_completed = false }, page, cancellationToken);

    /// <summary>
    /// An empty filter lists all projects.
    /// </summary>
    public Task<ScoroProjectDto[]> GetProjectsAsync(int page, CancellationToken cancellationToken)
        => ListAsync<ScoroProjectDto>("projects", new { }, page, cancellationToken);

    /// <summary>
    /// The anonymous members are named from and to, which become the range bounds of created_date.
    /// </summary>
    public Task<ScoroTaskDto[]> GetTasksForCreatedRange(DateTime from, DateTime to, int page, CancellationToken cancellationToken)
        => ListAsync<ScoroTaskDto>("tasks", new { created_date = new { from, to } }, page, cancellationToken);

    /// <summary>
    /// Unlike the other list methods, page comes before the filter values here.
    /// </summary>
    public Task<ScoroTaskDto[]> GetTasksByIdsAsync(int page, int[] ids, CancellationToken cancellationToken)
        => ListAsync<ScoroTaskDto>("tasks", new { event_id = ids }, page, cancellationToken);

    /// <summary>
    /// The users' time entries starting from <paramref name="from"/> up to before <paramref name="to"/>.
    /// </summary>
    public Task<ScoroTimeEntryDto[]> GetTimeEntriesForRangeAsync(DateTime from, DateTime to, int[] userIds, int page, CancellationToken cancellationToken)
        => ListAsync<ScoroTimeEntryDto>("timeEntries", new { user_id = userIds, start_datetime = new { from, to } }, page, cancellationToken);

    /// <summary>
    /// The path carries no entry id, and the answered entry is returned.
    /// </summary>
    public async Task<ScoroTimeEntryDto> CreateTimeEntryAsync(ScoroTimeEntryRequest request, CancellationToken cancellationToken)
        => (await SendAsync<ScoroTimeEntryDto>("timeEntries/modify", new() { ["request"] = request }, cancellationToken).ConfigureAwait(false))!;

    /// <summary>
    /// The entry id comes from the request and goes into the path; the answered data is discarded.
    /// </summary>
    public Task ModifyTimeEntryAsync(ScoroTimeEntryRequest request, CancellationToken cancellationToken)
        => SendAsync<ScoroTimeEntryDto>($"timeEntries/modify/{request.TimeEntryId}", new() { ["request"] = request }, cancellationToken);

    /// <summary>
    /// The body starts empty but still gets the company id, key and language added further down.
    /// </summary>
    public Task DeleteTimeEntryAsync(int timeEntryId, CancellationToken cancellationToken)
        => SendAsync<JsonElement>($"timeEntries/delete/{timeEntryId}", [], cancellationToken);

    /// <summary>
    /// Signs a user in to the configured company with the user's own account and password.
    /// </summary>
    public async Task<UserToken> AuthenticateAsync(string account, string password, CancellationToken cancellationToken)
    {
        // Only the company id and subdomain come from configuration; the user's account and
        // password replace the API key.
        var configuration = GetConfiguration();
        return (await PostAsync<UserToken>(configuration.SubDomain, "userAuth/modify",
            new() { ["company_account_id"] = configuration.CompanyId, ["username"] = account, ["password"] = password }, cancellationToken).ConfigureAwait(false))!;
    }

    /// <summary>
    /// Throws unless the key, not yet saved, reads the company's projects.
    /// </summary>
    public Task TestApiKeyAuthentication(string companyId, string apiKey, string subDomain, CancellationToken cancellationToken)
        => PostAsync<JsonElement>(subDomain, "projects/list",
            new() { ["company_account_id"] = companyId, ["apiKey"] = apiKey, ["page"] = 1, ["per_page"] = 1 }, cancellationToken);

    /// <summary>
    /// A null data field becomes an empty array, which ends the callers' paging loops.
    /// </summary>
    private async Task<T[]> ListAsync<T>(string module, object filter, int page, CancellationToken cancellationToken)
        => await SendAsync<T[]>($"{module}/list", new() { ["filter"] = filter, ["page"] = page, ["per_page"] = PageSize }, cancellationToken).ConfigureAwait(false) ?? [];

    private Task<T?> SendAsync<T>(string path, Dictionary<string, object?> body, CancellationToken cancellationToken)
    {
        // The caller's dictionary is changed in place, and any existing keys with these names are
        // overwritten.
        var configuration = GetConfiguration();
        body["company_account_id"] = configuration.CompanyId;
        body["apiKey"] = configuration.ApiKey;
        return PostAsync<T>(configuration.SubDomain, path, body, cancellationToken);
    }

    /// <summary>
    /// Throws InvalidOperationException when the Scoro configuration is absent.
    /// </summary>
    private Configuration GetConfiguration()
        => appSettings.GetSnapshot().GetScoroConfiguration(secretProtector) ?? throw new InvalidOperationException("Scoro is not configured.");

    /// <summary>
    /// Throws for an answer other than "OK".
    /// </summary>
    private async Task<T?> PostAsync<T>(string subDomain, string path, Dictionary<string, object?> body, CancellationToken cancellationToken)
    {
        // Added to every request, including sign-in and key tests.
        body["lang"] = "eng";
        // A configured service address replaces the default; without a {0} it is used unchanged.
        var url = string.Format(appSettings.GetSnapshot().GetScoroServiceUrl() ?? DefaultUrl, subDomain);
        using var httpClient = httpClientFactory.CreateClient();
        using var response = await httpClient.PostAsJsonAsync($"{url}/api/v2/{path}", body, Options, cancellationToken).ConfigureAwait(false);
        // The body is read before the status check, so an error answer's own status code can go
        // into the message.
        var result = await response.Content.ReadFromJsonAsync<ScoroResponse<T>>(Options, cancellationToken).ConfigureAwait(false);
        // Throws on an HTTP failure, a missing body or any status other than OK. Scoro's status
        // code is preferred over the HTTP one.
        if (!response.IsSuccessStatusCode || result?.Status != "OK")
            throw new HttpRequestException($"Scoro {path} answered {result?.StatusCode ?? (int)response.StatusCode}.", null, response.StatusCode);
        // result cannot be null here, because a null result fails the status check above.
        return result.Data;
    }
}
