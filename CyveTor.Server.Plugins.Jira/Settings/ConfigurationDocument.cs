/*
 * Configuration record holding client credentials, an optional cloud flag, and optional server and
 * redirect addresses.
 */
namespace CyveTor.Server.Plugins.Jira.Settings;

public record ConfigurationDocument(string ClientId, string ClientSecret, bool? IsCloud, string ServerUrl = null, string RedirectUri = null)
{
}
