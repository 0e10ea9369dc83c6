/*
 * Hands out access credentials for the administrator, or for a user when a user id is given, by
 * refreshing the stored refresh token through JiraOAuthClient. Results are cached in memory, keyed
 * by refresh token. One async lock serialises every lookup and refresh, so concurrent callers
 * never spend the same refresh token twice. When Jira rotates the refresh token, the new one is
 * written back to the settings scope it came from before it is cached.
 */
using System.Collections.Concurrent;
using CyveTor.Server.Plugins.Jira.Authentication.Models;
using CyveTor.Server.Plugins.Jira.Settings;
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.AsyncHelpers;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.TimeProviders;

namespace CyveTor.Server.Plugins.Jira.Authentication;

/// <summary>
/// Access tokens from the stored refresh tokens: the administrator's, or a user's when a user id is
/// given. Each access token is kept until shortly before it expires; a new refresh token Jira
/// hands out is stored in place of the old one.
/// </summary>
public class ServerAuthenticationService(GlobalAppSettings appSettings, IPluginSecretProtector secretProtector, JiraOAuthClient oAuthClient, IMultitenancySettings multitenancySettings)
{
    /// <summary>
    /// Keyed by the decrypted refresh token; an entry counts as valid until its ExpiresUtc.
    /// </summary>
    private readonly ConcurrentDictionary<string, (Credentials Credentials, DateTime ExpiresUtc)> _tokens = new();
    private readonly AsyncLock _lock = new();

    public async Task<Credentials?> EnsureAuthenticatedAsync(bool isCloud, int? userId, CancellationToken cancellationToken = default)
    {
        var snapshot = userId is { } id ? appSettings.GetSnapshot(SettingsScopes.User(id)) : appSettings.GetSnapshot();
        var configuration = snapshot.GetJiraConfiguration(secretProtector);
        var adminUser = snapshot.GetJiraAdminUser(secretProtector);
        var jiraUser = userId is null ? null : snapshot.GetJiraUser(secretProtector);
        // With a user id only the user's token is used, without one only the administrator's;
        // either missing means null.
        var refreshToken = userId is null ? adminUser?.RefreshToken : jiraUser?.RefreshToken;
        if (configuration is null || refreshToken is null)
            return null;

        using (await _lock.LockAsync(cancellationToken).ConfigureAwait(false))
        {
            // The cache is checked inside the lock, so a caller that waited sees the credentials
            // the previous holder just stored.
            if (_tokens.TryGetValue(refreshToken, out var cached) && cached.ExpiresUtc > Clock.DateTimeUtcNow())
                return cached.Credentials;

            var tokens = await oAuthClient.RefreshAsync(configuration, refreshToken, cancellationToken).ConfigureAwait(false);
            // The cloud id always comes from the administrator record, even for a user's token,
            // and only for Cloud.
            var credentials = new Credentials(tokens.AccessToken, tokens.RefreshToken ?? refreshToken, isCloud ? adminUser?.CloudId : null);
            if (credentials.RefreshToken != refreshToken)
            {
                // A user's change goes to that user's scope; the administrator's goes to the
                // current scope with multitenancy, else to the global scope.
                using var updater = userId is { } uid
                    ? await appSettings.GetUpdaterAsync(SettingsScopes.User(uid), cancellationToken).ConfigureAwait(false)
                    : multitenancySettings.Enabled
                        ? await appSettings.GetUpdaterAsync(cancellationToken).ConfigureAwait(false)
                        : await appSettings.GetUpdaterForGlobalScopeAsync(cancellationToken).ConfigureAwait(false);
                // jiraUser is non-null exactly when a user id was given, and otherwise the token
                // came from adminUser, so adminUser is non-null on the other branch.
                if (jiraUser is not null)
                    updater.SetJiraUser(jiraUser with { RefreshToken = credentials.RefreshToken }, secretProtector);
                else
                    updater.SetJiraAdminUser(adminUser! with { RefreshToken = credentials.RefreshToken! }, secretProtector);
                await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
            }

            // Cached 60 seconds short of Jira's lifetime: an expires_in of 3600 is trusted for
            // 3540 seconds; below 60 the entry is already stale and the next call refreshes.
            _tokens[credentials.RefreshToken!] = (credentials, Clock.DateTimeUtcNow().AddSeconds(tokens.ExpiresIn - 60));
            return credentials;
        }
    }
}
