/*
 * Sends authenticated HTTP requests to Jira and returns the response body as a string. The current
 * Jira configuration decides whether the base URL is the cloud API plus a cloud ID or the
 * configured server URL. Credentials come from the caller's access token or from the
 * authentication service. When Jira reports a missing issue, a sentinel string is returned instead
 * of throwing. Other failed responses raise a system warning for the status code, then throw.
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CyveTor.Server.Plugins.Jira.Authentication;
using CyveTor.Server.Plugins.Jira.Authentication.Models;
using CyveTor.Server.Plugins.Jira.Settings;
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Server.Notifications;
using Oblatix.CyveTor.Shared.AppSettings;
using Microsoft.Extensions.Logging;

namespace CyveTor.Server.Plugins.Jira.DataAccess;

public class DataAccessApiSender
{
    /// <summary>
    /// Sentinel returned in place of a body when Jira reports that the issue does not exist;
    /// callers compare the result against it rather than catching an exception.
    /// </summary>
    public const string NotFoundResponse = "notFound";

    private readonly NotificationService _notificationService;
    private readonly ServerAuthenticationService _serverAuthenticationService;
    private readonly GlobalAppSettings _appSettings;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILogger<DataAccessApiSender> _logger;

    private readonly IPluginSecretProtector _secretProtector;

    public DataAccessApiSender(NotificationService notificationService, ServerAuthenticationService serverAuthenticationService, GlobalAppSettings appSettings, IHttpClientFactory httpClientFactory, ILogger<DataAccessApiSender> logger, IPluginSecretProtector secretProtector)
    {
        _notificationService = notificationService;
        _serverAuthenticationService = serverAuthenticationService;
        _appSettings = appSettings;
        _httpClientFactory = httpClientFactory;
        _logger = logger;
        _secretProtector = secretProtector;
    }

    /// <summary>
    /// An explicit accessToken takes precedence; cyveTorUserId is only used when no token is
    /// supplied.
    /// </summary>
    public async Task<string> SendAsync(
        HttpMethod method,
        string url,
        CancellationToken cancellationToken,
        string? accessToken = null,
        string? cloudId = null,
        HttpContent? content = null,
        int? cyveTorUserId = null)
    {
        // The settings snapshot is read fresh on each call, so configuration changes apply to the
        // next request.
        var configuration = _appSettings.GetSnapshot().GetJiraConfiguration(_secretProtector);

        if (configuration == null)
            throw new NullReferenceException("Jira configuration not set.");

        Credentials? credentials;

        if (accessToken != null)
        {
            // The supplied token is wrapped as is, with no second credential and the cloudId
            // passed through unchanged.
            credentials = new Credentials(accessToken, null, cloudId);
        }
        else
        {
            // Without a token, credentials come from the authentication service for the cloud or
            // server mode and the optional user. A null result falls through to the exception
            // below.
            credentials = await _serverAuthenticationService.EnsureAuthenticatedAsync(configuration.IsCloud, cyveTorUserId).ConfigureAwait(false);
        }

        if (credentials == null)
            throw new Exception($"Credentials not set. Url: {url} Method: {method}");

        // Plain concatenation with no separator added, so url must carry its own leading slash. In
        // cloud mode, url "/rest/api/2/issue/10" becomes the cloud API URL + "/ex/jira/" + CloudId
        // + "/rest/api/2/issue/10".
        var requestUrl = configuration.IsCloud
            ? _appSettings.GetSnapshot().GetJiraCloudApiUrl() + "/ex/jira/" + credentials.CloudId + url
            : configuration.ServerUrl + url;

        var request = new HttpRequestMessage(method, requestUrl);

        if (content != null) request.Content = content;

        request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", credentials.AccessToken);
        request.Headers.Accept.Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));
        request.Headers.UserAgent.Add(System.Net.Http.Headers.ProductInfoHeaderValue.Parse("CyveTor"));

        using var client = _httpClientFactory.CreateClient();
        var response = await client.SendAsync(request, cancellationToken).ConfigureAwait(false);

        if (!response.IsSuccessStatusCode)
        {
            // The body is read once before branching, so both the not-found check and the
            // exception message can use it.
            var responseString = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);

            // When Jira does not have a issue with requested ID, we should not be sending any status change requests or sign in
            if (response.StatusCode == HttpStatusCode.NotFound && responseString.Contains("Issue does not exist"))
            {
                _logger.LogInformation("Issue not found. Url: " + requestUrl + " ");
                return NotFoundResponse;
            }

            // The warning is created before throwing, so the failure is visible to administrators
            // even if the caller swallows the exception.
            await CreateErrorNotification(response.StatusCode, cancellationToken).ConfigureAwait(false);

            throw new Exception(
                $"Error contacting Jira. \nStatus Code: {response.StatusCode}." +
                $" \nContent: {responseString}");
        }

        // Success returns the raw body, typically JSON given the Accept header, without parsing
        // it.
        return await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
    }

    private async Task CreateErrorNotification(HttpStatusCode statusCode, CancellationToken cancellationToken)
    {
        // One key per numeric status code, e.g. "CyveTor/Jira/401", so repeated failures with
        // the same code raise a single warning while a new code raises another.
        var notificationKey = $"CyveTor/Jira/{(int)statusCode}";
        // Returns early when a warning already exists for this status code.
        if (await _notificationService.NotificationExistsAsync(notificationKey, cancellationToken).ConfigureAwait(false))
            return;

        // A 401 gets a fixed message with no parameters. Any other code fills the [errorCode]
        // placeholder, so a 503 yields "503".
        if (statusCode == HttpStatusCode.Unauthorized)
        {
            await _notificationService.CreateAsync(
                    CreateNotification.System(
                        notificationKey,
                        NotificationType.Warning,
                        "private/administration/connectionsConfiguration",
                        "jira.unauthorizedErrorNotification",
                        null),
                    cancellationToken)
                .ConfigureAwait(false);
        }
        else
        {
            await _notificationService.CreateAsync(
                    CreateNotification.System(
                        notificationKey,
                        NotificationType.Warning,
                        "private/administration/connectionsConfiguration",
                        "jira.httpErrorNotification",
                        new Dictionary<string, string>
                        {
                            { "[errorCode]", ((int)statusCode).ToString() }
                        }),
                    cancellationToken)
                .ConfigureAwait(false);
        }
    }
}
