using CyveTor.Server.Plugins.Asana.Settings;

namespace CyveTor.Server.Plugins.Asana.Authentication;

/// <summary>
/// An OAuth sign-in under way: the app (with the redirect URI sent) and whether the administrator
/// connects the account that reads the tasks, a user connects their own, or the app is only tested.
/// </summary>
public record AuthenticationSession(Configuration Configuration, bool IsAdmin, bool IsTest = false);
