/*
 * Streams workspaces, the projects of the configured workspace, and the tasks of one project from
 * the Asana REST API as async sequences. Each getter builds its first URL from the base URL in a
 * settings snapshot. It then loops: SendAsync fetches one page with a bearer token from the
 * authentication service, the JSON is deserialized into a page, and the page's next-page URI feeds
 * the next pass until it is null. Items are yielded lazily, so pages are only requested as the
 * caller enumerates. A non-success HTTP status creates an error notification, unless one with the
 * same status-code key already exists, and then throws.
 */
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text.Json;
using CyveTor.Server.Plugins.Asana.Authentication;
using CyveTor.Server.Plugins.Asana.DataAccess.Models;
using CyveTor.Server.Plugins.Asana.Mapping;
using CyveTor.Server.Plugins.Asana.Settings;
using Oblatix.CyveTor.Server.Notifications;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Json;

namespace CyveTor.Server.Plugins.Asana.DataAccess;

public class DataAccessApi
{
    private readonly ServerAuthenticationService _serverAuthenticationService;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly NotificationService _notificationService;
    private readonly GlobalAppSettings _appSettings;

    public DataAccessApi(
        ServerAuthenticationService serverAuthenticationService,
        IHttpClientFactory httpClientFactory,
        NotificationService notificationService,
        GlobalAppSettings appSettings)
    {
        _serverAuthenticationService = serverAuthenticationService;
        _httpClientFactory = httpClientFactory;
        _notificationService = notificationService;
        _appSettings = appSettings;
    }

    /// <summary>
    /// Asana pages its results: each response carries Data plus an optional NextPage whose Uri is
    /// the complete URL of the following page.
    /// </summary>
    public async IAsyncEnumerable<WorkspaceDto> GetWorkspaceDataAsync([EnumeratorCancellation]CancellationToken cancellationToken)
    {
        var url = $"{_appSettings.GetSnapshot().GetAsanaBaseUrl()}/api/1.0/workspaces";

        while (true)
        {
            // Every page goes through SendAsync, so authentication is re-ensured before each
            // request, not just once per enumeration.
            var responseString = await SendAsync(HttpMethod.Get, url, cancellationToken).ConfigureAwait(false) ??
                                 throw new HttpRequestException("No response from Asana");
        
            var response = JsonSerializer.Deserialize<GetDataResponse<WorkspaceDto>>(responseString, JsonOptions.Default) ??
                           throw new HttpRequestException("Could not parse user from " + responseString);
            
            // The next URL is captured before this page's items are yielded. The loop stops after
            // yielding the page whose NextPage is absent. For example, with three pages the loop
            // runs three times and breaks on the third.
            url = response.NextPage?.Uri;
            foreach (var item in response.Data)
            {
                yield return item;
            }

            if (url == null)
            {
                break;
            }
        }
    }

    public async IAsyncEnumerable<ProjectDto> GetProjectsAsync([EnumeratorCancellation]CancellationToken cancellationToken)
    {
        var settings = _appSettings.GetSnapshot().GetAsanaSettings();
        // Because this is an async iterator, a missing settings object or SelectedWorkspaceId
        // throws ArgumentNullException on the first MoveNextAsync, not when the method is called.
        // The check still runs before any HTTP request is sent.
        var workspaceId = settings?.SelectedWorkspaceId ?? throw new ArgumentNullException(nameof(settings.SelectedWorkspaceId));
        var url = $"{_appSettings.GetSnapshot().GetAsanaBaseUrl()}/api/1.0/workspaces/{workspaceId}/projects";

        while (true)
        {
            var responseString = await SendAsync(HttpMethod.Get, url, cancellationToken).ConfigureAwait(false) ??
                                 throw new HttpRequestException("No response from Asana");
        
            var response = JsonSerializer.Deserialize<GetDataResponse<ProjectDto>>(responseString, JsonOptions.Default) ??
                           throw new HttpRequestException("Could not parse user from " + responseString);
            
            url = response.NextPage?.Uri;
            foreach (var item in response.Data)
            {
                yield return item;
            }

            if (url == null)
            {
                break;
            }
        }
    }

    public async IAsyncEnumerable<TaskDto> GetTasksAsync(
        string projectId,
        DateOnly? closedSince,
        DateTime? modifiedSince,
        [EnumeratorCancellation]CancellationToken cancellationToken)
    {
        var baseUrl = _appSettings.GetSnapshot().GetAsanaBaseUrl();
        // opt_fields limits each task to name and assignee. modifiedSince is written with the "s"
        // format (yyyy-MM-ddTHH:mm:ss, no offset) and closedSince with "O" (yyyy-MM-dd for a
        // DateOnly). For example, project "p1" with both filters null gives
        // ".../projects/p1/tasks?&opt_fields=name,assignee".
        var url = modifiedSince != null
            ? $"{baseUrl}/api/1.0/projects/{projectId}/tasks?" +
              $"&opt_fields=name,assignee" +
              $"&modified_since={modifiedSince:s}" +
              (closedSince == null ? "" : $"&completed_since={closedSince:O}&")
            : $"{baseUrl}/api/1.0/projects/{projectId}/tasks?" +
               "&opt_fields=name,assignee" +
              (closedSince == null ? "" : $"&completed_since={closedSince:O}");

        while (true)
        {
            var responseString = await SendAsync(HttpMethod.Get, url, cancellationToken).ConfigureAwait(false) ??
                                 throw new HttpRequestException("No response from Asana");
        
            var response = JsonSerializer.Deserialize<GetDataResponse<TaskDto>>(responseString, JsonOptions.Default) ??
                           throw new HttpRequestException("Could not parse user from " + responseString);
            
            url = response.NextPage?.Uri;
            foreach (var item in response.Data)
            {
                yield return item;
            }

            if (url == null)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Returns the raw response body as a string. An explicit accessToken takes precedence over the
    /// stored credentials, but EnsureAuthenticatedAsync is still awaited on every call.
    /// </summary>
    private async Task<string> SendAsync(HttpMethod method, string url, CancellationToken cancellationToken, string? accessToken = null, HttpContent? content = null)
    {
        var credentials = await _serverAuthenticationService.EnsureAuthenticatedAsync().ConfigureAwait(false);
        // The call fails only when neither stored credentials nor an explicit token is available.
        // The message includes the URL and method.
        if (credentials == null && accessToken == null)
        {
            throw new Exception("Credentials not set. Url: " + url + " Method: " + method);
        }

        // Content is attached only when supplied, so GET requests carry no body.
        var request = new HttpRequestMessage(method, url);
        if (content != null)
        {
            request.Content = content;
        }
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken ?? credentials!.AccessToken);
        request.Headers.Accept.Add(MediaTypeWithQualityHeaderValue.Parse("application/json"));

        // A new client is created from the factory and disposed for each request.
        using var client = _httpClientFactory.CreateClient();
        var response = await client.SendAsync(request, cancellationToken).ConfigureAwait(false);
        
        // The notification is raised before the body is read. The thrown exception then carries
        // the status code and the error body.
        if (!response.IsSuccessStatusCode)
        {
            await CreateErrorNotification(response.StatusCode, cancellationToken).ConfigureAwait(false); 
            
            var errorText = $"Error contacting Asana. \nStatus Code: {response.StatusCode}.";
            var errorContent = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            throw new Exception(errorText + " \nContent: " + errorContent);
        }

        return await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
    }

    private async Task CreateErrorNotification(System.Net.HttpStatusCode statusCode, CancellationToken cancellationToken)
    {
        // The key depends only on the numeric status. For example, a 401 gives
        // "CyveTor/Asana/401", so repeated failures with the same code reuse one existing
        // notification instead of adding more.
        var notificationKey = $"CyveTor/Asana/{(int) statusCode}";
        var existingNotification = await _notificationService.NotificationExistsAsync(notificationKey, cancellationToken).ConfigureAwait(false);
        if (existingNotification)
        {
            return;
        }

        // A 401 gets its own message with no parameters. Any other status passes its enum name
        // (for example "NotFound" for 404) as the "[errorCode]" value. Both messages link to the
        // connections configuration page.
        if (statusCode == System.Net.HttpStatusCode.Unauthorized)
        {
            await _notificationService.CreateAsync(
                CreateNotification.System(
                    notificationKey: notificationKey,
                    type: NotificationType.Error,
                    urlPath: "private/administration/connectionsConfiguration",
                    messageLocalizationKey: "asana.unauthorizedErrorNotification"),
                cancellationToken).ConfigureAwait(false);
        }
        else
        {
            await _notificationService.CreateAsync(
                CreateNotification.System(
                    notificationKey: notificationKey,
                    type: NotificationType.Error,
                    urlPath: "private/administration/connectionsConfiguration",
                    messageLocalizationKey: "asana.httpErrorNotification",
                    keyValues: new Dictionary<string, string>
                    {
                        ["[errorCode]"] = statusCode.ToString()
                    }),
                cancellationToken).ConfigureAwait(false);
        }
    }
}
