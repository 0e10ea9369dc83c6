/*
 * Carries the Asana access token that EnsureAuthenticatedAsync returns.
 */
namespace CyveTor.Server.Plugins.Asana.Authentication;

public record Credentials(string AccessToken);
