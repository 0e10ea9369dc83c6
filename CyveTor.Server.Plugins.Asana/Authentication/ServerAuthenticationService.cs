/*
 * Gets Asana tokens from the OAuth token endpoint, either for a sign-in's authorization code or
 * from the stored administrator refresh token. Access tokens obtained by refresh are cached in
 * memory per refresh token until shortly before they expire, so repeated calls reuse one token.
 * Both paths go through RequestTokensAsync, which adds the app's client id and secret to the form
 * before posting it.
 */
using System.Collections.Concurrent;
using System.Net.Http.Json;
using CyveTor.Server.Plugins.Asana.Settings;
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Json;

namespace CyveTor.Server.Plugins.Asana.Authentication;

/// <summary>
/// Asana's token endpoint: exchanges a sign-in's code for tokens, and gives the access token of
/// the administrator's account (of the current tenant), refreshed when it expires.
/// </summary>
public class ServerAuthenticationService(GlobalAppSettings appSettings, IPluginSecretProtector secretProtector, IHttpClientFactory httpClientFactory)
{
    /// <summary>
    /// Keyed by refresh token. Once the stored administrator refresh token changes, the old entry
    /// is no longer found and a new access token is requested.
    /// </summary>
    private readonly ConcurrentDictionary<string, (Credentials Credentials, DateTime ExpiresUtc)> _accessTokens = new();

    /// <summary>Null when no administrator account is connected.</summary>
    public async Task<Credentials?> EnsureAuthenticatedAsync()
    {
        var snapshot = appSettings.GetSnapshot();
        var refreshToken = snapshot.GetAsanaAdminUser(secretProtector)?.RefreshToken;
        var configuration = snapshot.GetAsanaConfiguration(secretProtector);
        // Both the refresh token and the app configuration are needed. If either is missing, no
        // request is sent.
        if (refreshToken is null || configuration is null)
        {
            return null;
        }

        if (_accessTokens.TryGetValue(refreshToken, out var cached) && cached.ExpiresUtc > DateTime.UtcNow)
        {
            return cached.Credentials;
        }

        var tokens = await RequestTokensAsync(configuration, new() { ["grant_type"] = "refresh_token", ["refresh_token"] = refreshToken }).ConfigureAwait(false);
        // With an ExpiresIn of 3600, the entry is kept for 3540 seconds. An ExpiresIn under 60
        // gives an expiry already in the past, so the next call requests a token again.
        var credentials = new Credentials(tokens.AccessToken);
        // A minute early, so a token is not sent just as it expires.
        _accessTokens[refreshToken] = (credentials, DateTime.UtcNow.AddSeconds(tokens.ExpiresIn - 60));
        return credentials;
    }

    public Task<AuthenticationTokens> GetTokensAsync(AuthenticationSession session, string code)
        => RequestTokensAsync(session.Configuration, new()
        {
            ["grant_type"] = "authorization_code", ["code"] = code, ["redirect_uri"] = session.Configuration.RedirectUri!
        });

    private async Task<AuthenticationTokens> RequestTokensAsync(Configuration configuration, Dictionary<string, string> form)
    {
        form["client_id"] = configuration.ClientId;
        form["client_secret"] = configuration.ClientSecret;
        using var client = httpClientFactory.CreateClient();
        using var response = await client.PostAsync(appSettings.GetSnapshot().GetAsanaBaseUrl() + "/-/oauth_token", new FormUrlEncodedContent(form)).ConfigureAwait(false);
        // A non-success status throws here, so nothing is returned and nothing is cached.
        response.EnsureSuccessStatusCode();
        return (await response.Content.ReadFromJsonAsync<AuthenticationTokens>(JsonOptions.Default).ConfigureAwait(false))!;
    }
}
