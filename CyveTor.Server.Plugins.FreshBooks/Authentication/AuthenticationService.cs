/*
 * Handles the administrator's FreshBooks OAuth tokens. ConnectAsync trades the redirect's code for
 * tokens, reads the signed-in user and stores it as the administrator together with its refresh
 * token. GetAccessTokenAsync then serves a cached access token or refreshes it. RequestTokensAsync
 * caches each new access token under the refresh token issued with it; because that refresh token
 * is the one saved, the next GetAccessTokenAsync finds the entry. Settings are written through the
 * tenant's updater or the global one, depending on multitenancy.
 */
using System.Collections.Concurrent;
using CyveTor.Server.Plugins.FreshBooks.DataAccess;
using CyveTor.Server.Plugins.FreshBooks.Settings;
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.TimeProviders;

namespace CyveTor.Server.Plugins.FreshBooks.Authentication;

/// <summary>
/// The administrator's FreshBooks sign-in (OAuth 2): the code FreshBooks redirects back with is
/// exchanged for tokens, and later access tokens come from the stored refresh token. FreshBooks
/// gives a new refresh token, good once, with each access token; it is stored in the old one's place.
/// </summary>
public class AuthenticationService(FreshBooksHttpClient httpClient, GlobalAppSettings appSettings, IPluginSecretProtector secretProtector, IMultitenancySettings multitenancySettings)
{
    public const string AuthorizeUrl = "https://auth.freshbooks.com/oauth/authorize";

    private readonly ConcurrentDictionary<string, (string AccessToken, DateTime ExpiresUtc)> _accessTokensByRefreshToken = new();
    /// <summary>
    /// Serialises refreshes so that two callers cannot both send the same single-use refresh token;
    /// only the first of them could succeed.
    /// </summary>
    private readonly SemaphoreSlim _refreshLock = new(1, 1);

    /// <summary>
    /// Needs the configuration to be saved first, otherwise GetConfiguration throws.
    /// </summary>
    public string GetAuthorizeUri(string redirectUri)
        => $"{AuthorizeUrl}?client_id={Uri.EscapeDataString(GetConfiguration().ClientId)}&response_type=code&redirect_uri={Uri.EscapeDataString(redirectUri)}";

    /// <summary>
    /// Stores the user the code was given to, with its business, as the administrator user.
    /// </summary>
    public async Task ConnectAsync(string code, string redirectUri, CancellationToken cancellationToken)
    {
        var (accessToken, refreshToken) = await RequestTokensAsync(new() { ["grant_type"] = "authorization_code", ["code"] = code, ["redirect_uri"] = redirectUri },
            cancellationToken).ConfigureAwait(false);
        var me = (await httpClient.SendAsync(HttpMethod.Get, "/auth/api/v1/users/me", null, accessToken, cancellationToken).ConfigureAwait(false))!["response"]!;
        // Only the first business membership is used, and a user without any membership fails
        // here.
        var business = me["business_memberships"]![0]!["business"]!;
        await SaveAdminUserAsync(new AdminUser((string)me["email"]!, refreshToken, (int)me["id"]!, (int)business["id"]!, (string)business["account_id"]!),
            cancellationToken).ConfigureAwait(false);
    }

    public async Task<string> GetAccessTokenAsync(CancellationToken cancellationToken)
    {
        await _refreshLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var adminUser = appSettings.GetSnapshot().GetFreshBooksAdminUser(secretProtector) ?? throw new InvalidOperationException("FreshBooks is not connected.");
            // The expiry is compared against Clock.DateTimeUtcNow, the same source that set
            // ExpiresUtc.
            if (_accessTokensByRefreshToken.TryGetValue(adminUser.RefreshToken, out var cached) && cached.ExpiresUtc > Clock.DateTimeUtcNow())
                return cached.AccessToken;
            var (accessToken, refreshToken) = await RequestTokensAsync(new() { ["grant_type"] = "refresh_token", ["refresh_token"] = adminUser.RefreshToken },
                cancellationToken).ConfigureAwait(false);
            // The refresh token just used is replaced by the one FreshBooks returned, and with
            // keeps the other administrator fields.
            await SaveAdminUserAsync(adminUser with { RefreshToken = refreshToken }, cancellationToken).ConfigureAwait(false);
            return accessToken;
        }
        finally
        {
            _refreshLock.Release();
        }
    }

    private async Task<(string AccessToken, string RefreshToken)> RequestTokensAsync(Dictionary<string, string> grant, CancellationToken cancellationToken)
    {
        var configuration = GetConfiguration();
        // Adds the app's credentials to the caller's dictionary, which is why each call passes a
        // new dictionary.
        grant["client_id"] = configuration.ClientId;
        grant["client_secret"] = configuration.ClientSecret;
        var tokens = (await httpClient.SendAsync(HttpMethod.Post, "/auth/oauth/token", grant, null, cancellationToken).ConfigureAwait(false))!;
        // A missing access_token, refresh_token or expires_in field throws on these casts. With an
        // expires_in of 3600, the cache entry lasts 3540 seconds.
        var (accessToken, refreshToken) = ((string)tokens["access_token"]!, (string)tokens["refresh_token"]!);
        // Taken as expired a minute early.
        _accessTokensByRefreshToken[refreshToken] = (accessToken, Clock.DateTimeUtcNow().AddSeconds((int)tokens["expires_in"]! - 60));
        return (accessToken, refreshToken);
    }

    private async Task SaveAdminUserAsync(AdminUser adminUser, CancellationToken cancellationToken)
    {
        // Disposed after the commit. With multitenancy, it updates the current tenant's settings.
        using var updater = await appSettings.GetFreshBooksUpdaterAsync(multitenancySettings, cancellationToken).ConfigureAwait(false);
        updater.SetFreshBooksAdminUser(adminUser, secretProtector);
        await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
    }

    private Configuration GetConfiguration()
        => appSettings.GetSnapshot().GetFreshBooksConfiguration(secretProtector) ?? throw new InvalidOperationException("FreshBooks is not configured.");
}
