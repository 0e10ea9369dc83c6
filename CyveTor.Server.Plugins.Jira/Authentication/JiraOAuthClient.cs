/*
 * Talks OAuth 2.0 to Jira: it builds the authorize URL, exchanges the returned code for tokens,
 * and refreshes them. Configuration.IsCloud picks the endpoints: Atlassian's auth host for Cloud,
 * or the server's own /rest/oauth2/latest for Server. Exchange and refresh both go through
 * RequestTokensAsync, which posts a form carrying the client id and secret. For Cloud, the
 * exchange then calls accessible-resources with the new access token and keeps the first site's id
 * as the cloud id.
 */
using System.Net.Http.Json;
using System.Text.Json;
using CyveTor.Server.Plugins.Jira.Authentication.Models;
using CyveTor.Server.Plugins.Jira.Settings;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Json;

namespace CyveTor.Server.Plugins.Jira.Authentication;

/// <summary>
/// Jira's OAuth 2.0: Atlassian's (3LO, the site from the accessible resources) for Jira Cloud,
/// the server's own /rest/oauth2/latest for Jira Server.
/// </summary>
public class JiraOAuthClient(IHttpClientFactory httpClientFactory, GlobalAppSettings appSettings)
{
    /// <summary>
    /// One space-separated value, escaped as a whole; offline_access is the Atlassian scope that
    /// makes it return a refresh token.
    /// </summary>
    private const string CloudScopes = "read:jira-work write:jira-work read:jira-user offline_access";

    public string GetAuthorizeUrl(Configuration configuration, string state)
    {
        // RedirectUri must already be set. The same value is sent again when the code is
        // exchanged, and OAuth requires the two to match.
        var query = $"client_id={Uri.EscapeDataString(configuration.ClientId)}&redirect_uri={Uri.EscapeDataString(configuration.RedirectUri!)}&response_type=code&state={state}";
        // Cloud gets the fixed scope list and prompt=consent; Server asks only for the WRITE
        // scope.
        return configuration.IsCloud
            ? $"{appSettings.GetSnapshot().GetJiraCloudAuthUrl()}/authorize?audience=api.atlassian.com&scope={Uri.EscapeDataString(CloudScopes)}&prompt=consent&{query}"
            : $"{configuration.ServerUrl}/rest/oauth2/latest/authorize?scope=WRITE&{query}";
    }

    public async Task<JiraCredentials> ExchangeCodeAsync(Configuration configuration, string code, CancellationToken cancellationToken)
    {
        var tokens = await RequestTokensAsync(configuration, cancellationToken, ("grant_type", "authorization_code"), ("code", code),
            ("redirect_uri", configuration.RedirectUri!)).ConfigureAwait(false);
        string? cloudId = null;
        if (configuration.IsCloud)
        {
            using var client = httpClientFactory.CreateClient();
            using var request = new HttpRequestMessage(HttpMethod.Get, appSettings.GetSnapshot().GetJiraCloudApiUrl() + "/oauth/token/accessible-resources");
            request.Headers.Authorization = new("Bearer", tokens.AccessToken);
            using var response = await client.SendAsync(request, cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            var resources = await response.Content.ReadFromJsonAsync<JsonElement[]>(JsonOptions.Default, cancellationToken).ConfigureAwait(false);
            // Only the first accessible site is used when the account can reach several; an empty
            // array makes First throw.
            cloudId = resources!.First().GetProperty("id").GetString();
        }

        return new JiraCredentials(tokens.AccessToken, tokens.RefreshToken, cloudId);
    }

    /// <summary>
    /// The response may carry no new refresh token; ServerAuthenticationService then keeps the old
    /// one.
    /// </summary>
    public Task<TokenResponse> RefreshAsync(Configuration configuration, string refreshToken, CancellationToken cancellationToken)
        => RequestTokensAsync(configuration, cancellationToken, ("grant_type", "refresh_token"), ("refresh_token", refreshToken));

    private async Task<TokenResponse> RequestTokensAsync(Configuration configuration, CancellationToken cancellationToken, params (string, string)[] values)
    {
        var url = configuration.IsCloud
            ? appSettings.GetSnapshot().GetJiraCloudAuthUrl() + "/oauth/token"
            : configuration.ServerUrl + "/rest/oauth2/latest/token";
        // The client id and secret go in the form body after the grant values, not in an
        // Authorization header.
        var form = new FormUrlEncodedContent(values.Append(("client_id", configuration.ClientId)).Append(("client_secret", configuration.ClientSecret))
            .Select(a => KeyValuePair.Create(a.Item1, a.Item2)));
        using var client = httpClientFactory.CreateClient();
        using var response = await client.PostAsync(url, form, cancellationToken).ConfigureAwait(false);
        // Jira's error body goes into the exception message so the caller sees why the token
        // request failed.
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException($"Jira OAuth token request failed: {response.StatusCode} {await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false)}");
        return (await response.Content.ReadFromJsonAsync<TokenResponse>(JsonOptions.Default, cancellationToken).ConfigureAwait(false))!;
    }
}
