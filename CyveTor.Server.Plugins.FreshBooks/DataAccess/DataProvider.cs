/*
 * Reads and writes the connected FreshBooks business's data through the HTTP client. Every request
 * goes through SendAsync, which fetches an access token and the admin user, then builds the path
 * from that user's business or account id. List reads go through GetPagesAsync, which yields items
 * lazily page by page. Writes send the entry wrapped in a time_entry object.
 */
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using CyveTor.Server.Plugins.FreshBooks.Authentication;
using CyveTor.Server.Plugins.FreshBooks.DataAccess.Models;
using CyveTor.Server.Plugins.FreshBooks.Settings;
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.TimeProviders;

namespace CyveTor.Server.Plugins.FreshBooks.DataAccess;

/// <summary>
/// The connected business's projects, clients and time entries in FreshBooks, read page by page.
/// </summary>
public class DataProvider(FreshBooksHttpClient httpClient, AuthenticationService authenticationService, GlobalAppSettings appSettings, IPluginSecretProtector secretProtector)
{
    /// <summary>
    /// Dates are written with no zone suffix, so callers must pass UTC values.
    /// </summary>
    private const string DateTimeFormat = "yyyy-MM-ddTHH:mm:ss";

    public IAsyncEnumerable<FreshBooksProject> GetProjectsAsync(CancellationToken cancellationToken)
        => GetPagesAsync<FreshBooksProject>(a => $"/projects/business/{a.BusinessId}/projects?", "projects", cancellationToken);

    /// <summary>
    /// The path is rebuilt for each page, so the one-hour window is recomputed from the clock at
    /// every page request.
    /// </summary>
    public IAsyncEnumerable<FreshBooksProject> GetProjectsForLastHourAsync(CancellationToken cancellationToken = default)
        => GetPagesAsync<FreshBooksProject>(a => $"/projects/business/{a.BusinessId}/projects?updated_since={Clock.DateTimeUtcNow().AddHours(-1).ToString(DateTimeFormat)}&",
            "projects", cancellationToken);

    public IAsyncEnumerable<FreshBooksClient> GetClientsAsync(CancellationToken cancellationToken)
        => GetPagesAsync<FreshBooksClient>(a => $"/accounting/account/{a.AccountId}/users/clients?", "clients", cancellationToken);

    /// <summary>
    /// The time entries started in the range (UTC).
    /// </summary>
    public IAsyncEnumerable<FreshBooksTimeEntry> GetTimeEntriesAsync(DateTime fromUtc, DateTime toUtc, CancellationToken cancellationToken)
        => GetPagesAsync<FreshBooksTimeEntry>(a => $"/timetracking/business/{a.BusinessId}/time_entries?started_from={fromUtc.ToString(DateTimeFormat)}&started_to={toUtc.ToString(DateTimeFormat)}&",
            "time_entries", cancellationToken);

    /// <summary>
    /// The created entry is read back from the response's time_entry node, which carries the id
    /// FreshBooks assigned.
    /// </summary>
    public async Task<FreshBooksTimeEntry> CreateTimeEntryAsync(FreshBooksTimeEntry timeEntry, CancellationToken cancellationToken)
        => (await SendAsync(HttpMethod.Post, a => $"/timetracking/business/{a.BusinessId}/time_entries", new { time_entry = timeEntry }, cancellationToken)
            .ConfigureAwait(false))!["time_entry"].Deserialize<FreshBooksTimeEntry>(FreshBooksHttpClient.Json)!;

    public Task UpdateTimeEntryAsync(FreshBooksTimeEntry timeEntry, CancellationToken cancellationToken)
        => SendAsync(HttpMethod.Put, a => $"/timetracking/business/{a.BusinessId}/time_entries/{timeEntry.Id}", new { time_entry = timeEntry }, cancellationToken);

    public Task DeleteTimeEntryAsync(int id, CancellationToken cancellationToken)
        => SendAsync(HttpMethod.Delete, a => $"/timetracking/business/{a.BusinessId}/time_entries/{id}", null, cancellationToken);

    /// <param name="path">The path with its query, ending in "?" or "&amp;" for the page to follow.</param>
    private async IAsyncEnumerable<T> GetPagesAsync<T>(Func<AdminUser, string> path, string name, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // Pages starts at 1 so the first page is always fetched; each response then replaces it
        // with the reported count. For example, a reported 3 fetches pages 1, 2 and 3, while a
        // reported 0 stops after page 1.
        for (int page = 1, pages = 1; page <= pages; page++)
        {
            // The caller's path ends in "?" or "&", so appending the paging parameters keeps the
            // query valid.
            var answer = (await SendAsync(HttpMethod.Get, a => $"{path(a)}page={page}&per_page=100", null, cancellationToken).ConfigureAwait(false))!;
            // The accounting API puts its items and paging in response.result; the others put
            // the paging in meta.
            var result = answer["response"]?["result"] ?? answer;
            // A missing "pages" value makes the cast throw, ending the enumeration with an error.
            pages = (int)(result["meta"] ?? result)["pages"]!;
            foreach (var item in result[name].Deserialize<T[]>(FreshBooksHttpClient.Json)!)
                yield return item;
        }
    }

    private async Task<JsonNode?> SendAsync(HttpMethod method, Func<AdminUser, string> path, object? body, CancellationToken cancellationToken)
    {
        // The token is requested anew for every call, before the path is built.
        var accessToken = await authenticationService.GetAccessTokenAsync(cancellationToken).ConfigureAwait(false);
        // The settings snapshot is read on each request, so a changed admin user takes effect on
        // the next call; an unconfigured one is not checked here.
        var adminUser = appSettings.GetSnapshot().GetFreshBooksAdminUser(secretProtector)!;
        return await httpClient.SendAsync(method, path(adminUser), body, accessToken, cancellationToken).ConfigureAwait(false);
    }
}
