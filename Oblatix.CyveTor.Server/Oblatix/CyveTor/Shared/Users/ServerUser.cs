/*
 * An immutable user record; each change method returns a copy made with "with" and leaves the
 * original untouched. Nothing is stored until that copy is saved, and the saved value must be the
 * one returned. A new user starts with id 0, which UserDatabase.SaveAsync replaces with the next
 * free id.
 */
using Newtonsoft.Json;

namespace Oblatix.CyveTor.Shared.Users;

/// <summary>
/// A user of the server, signing in as a Windows user or as one of the server's own ("CyveTor").
/// Changes make a new user; the stored secrets are encoded, the password a hash.
/// </summary>
public sealed record ServerUser
{
    public int UserId { get; init; }
    public string UserType { get; init; } = "";
    /// <summary>The Windows SID, or the CyveTor user's lower-cased username.</summary>
    public string UserKey { get; init; } = "";
    public string Username { get; init; } = "";
    public string DisplayName { get; init; } = "";
    [JsonIgnore]
    public string Name => DisplayName;
    public string? Email { get; init; }
    public int? PrimaryTeamId { get; init; }
    public bool Deleted { get; init; }
    public UserActiveStatus ActiveStatus { get; init; }
    public string? LockSecret { get; init; }
    public string? Password { get; init; }
    public string? Token { get; init; }
    public string? CookieSecret { get; init; }
    public string? PasswordResetSecret { get; init; }
    public DateTime? PasswordResetDate { get; init; }
    public string? MailError { get; init; }

    /// <summary>
    /// The lockSecretHash argument goes into LockSecret, and userId defaults to 0 so the database
    /// assigns the id when saving.
    /// </summary>
    public static ServerUser CreateNew(string userType, string userKey, string username, string displayName,
        string? email = null, string? lockSecretHash = null, string? password = null, string? token = null,
        string? cookieSecret = null, int userId = 0, int? primaryTeamId = null)
        => new()
        {
            UserType = userType, UserKey = userKey, Username = username, DisplayName = displayName, Email = email,
            LockSecret = lockSecretHash, Password = password, Token = token, CookieSecret = cookieSecret,
            UserId = userId, PrimaryTeamId = primaryTeamId
        };

    /// <summary>
    /// Archive and Deactivate change only ActiveStatus; the Deleted flag is separate.
    /// </summary>
    public ServerUser Archive() => this with { ActiveStatus = UserActiveStatus.Archived };

    public ServerUser Deactivate() => this with { ActiveStatus = UserActiveStatus.Deactivated };

    /// <summary>
    /// Only sets the flag, so the document stays in the database.
    /// </summary>
    public ServerUser Delete() => this with { Deleted = true };

    /// <summary>
    /// Keeps the current Email.
    /// </summary>
    public ServerUser Update(string username, string displayName, string userKey) => Update(username, displayName, userKey, Email);

    public ServerUser Update(string username, string displayName, string userKey, string? email)
        => this with { Username = username, DisplayName = displayName, UserKey = userKey, Email = email };

    /// <summary>
    /// Sets the lock secret and leaves the credentials as they are.
    /// </summary>
    public ServerUser Lock(string lockSecret) => this with { LockSecret = lockSecret };

    public ServerUser Unlock(string password, string token, string cookieSecret)
        => this with { LockSecret = null, MailError = null, Password = password, Token = token, CookieSecret = cookieSecret };

    /// <summary>
    /// Clears any pending reset secret and date before setting the new credentials; LockSecret is
    /// left as it is, unlike in the hard reset.
    /// </summary>
    public ServerUser ResetPassword(string password, string token, string cookieSecret)
        => RemoveResetPassword() with { Password = password, Token = token, CookieSecret = cookieSecret };

    /// <summary>
    /// Set by an administrator: a locked user is activated with it.
    /// </summary>
    public ServerUser ResetPasswordHard(string password, string token, string cookieSecret)
        => ResetPassword(password, token, cookieSecret) with { LockSecret = null };

    /// <summary>
    /// Stores the reset secret with its date; RemoveResetPassword clears both together.
    /// </summary>
    public ServerUser ForgetPassword(string passwordResetSecret, DateTime passwordResetDate)
        => this with { PasswordResetSecret = passwordResetSecret, PasswordResetDate = passwordResetDate };

    public ServerUser RemoveResetPassword() => this with { PasswordResetSecret = null, PasswordResetDate = null };

    public ServerUser SetMailError(string? mailError) => this with { MailError = mailError };

    /// <summary>
    /// Null clears the primary team.
    /// </summary>
    public ServerUser SetPrimaryTeamId(int? primaryTeamId) => this with { PrimaryTeamId = primaryTeamId };
}
