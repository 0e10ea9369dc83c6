namespace CyveTor.Server.Plugins.FreshBooks.Settings;

/// <summary>
/// The FreshBooks user who connected the plug-in, with the business its data comes from and the
/// refresh token (stored encrypted).
/// </summary>
public record AdminUser(string Email, string RefreshToken, int IdentityId, int BusinessId, string AccountId);
