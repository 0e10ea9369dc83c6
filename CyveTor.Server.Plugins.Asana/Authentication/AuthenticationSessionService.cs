using System.Collections.Concurrent;
using Oblatix.CyveTor.Shared.AppSettings;
using CyveTor.Server.Plugins.Asana.Settings;

namespace CyveTor.Server.Plugins.Asana.Authentication;

/// <summary>
/// Starts OAuth sign-ins at Asana and keeps each one by its state until Asana sends the browser
/// back with it.
/// </summary>
public class AuthenticationSessionService(GlobalAppSettings appSettings)
{
    private readonly ConcurrentDictionary<string, AuthenticationSession> _sessions = new();

    /// <summary>Returns the address of Asana's authorize page for the session.</summary>
    public string StartSession(AuthenticationSession session)
    {
        var state = Guid.NewGuid().ToString("N");
        _sessions[state] = session;
        return $"{appSettings.GetSnapshot().GetAsanaBaseUrl()}/-/oauth_authorize?client_id={Uri.EscapeDataString(session.Configuration.ClientId)}" +
               $"&redirect_uri={Uri.EscapeDataString(session.Configuration.RedirectUri!)}&response_type=code&state={state}";
    }

    /// <summary>The session the state belongs to, once; null for an unknown state.</summary>
    public AuthenticationSession? EndSession(string state) => _sessions.TryRemove(state, out var session) ? session : null;
}
