using System.Collections.Concurrent;
using CyveTor.Server.Plugins.Jira.Authentication.Models;

namespace CyveTor.Server.Plugins.Jira.Authentication;

/// <summary>
/// Keeps the OAuth sign-ins under way by their state, from the authorize address to the redirect.
/// </summary>
public class AuthenticationSessionService(JiraOAuthClient oAuthClient)
{
    private readonly ConcurrentDictionary<string, AuthenticationSession> _sessions = new();

    /// <summary>
    /// The address of Jira's authorize page for the session.
    /// </summary>
    public string StartSession(AuthenticationSession session)
    {
        var state = Guid.NewGuid().ToString("N");
        _sessions[state] = session;
        return oAuthClient.GetAuthorizeUrl(session.Configuration, state);
    }

    public AuthenticationSession? EndSession(string state) => _sessions.TryRemove(state, out var session) ? session : null;
}
