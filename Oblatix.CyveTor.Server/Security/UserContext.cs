using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Security;

/// <summary>
/// Who the work runs for: the user, what they may do, and their settings scopes.
/// </summary>
public sealed record UserContext(ServerUser User, AuthorizationToken Token, SettingsScope[] SettingsScopes);
