/*
 * Form record holding a required cloud flag, client credentials and a server address.
 */
namespace CyveTor.Server.Plugins.Jira.Settings;

public record ConfigurationForm(bool IsCloud, string ClientId, string ClientSecret, string ServerUrl)
{
}
