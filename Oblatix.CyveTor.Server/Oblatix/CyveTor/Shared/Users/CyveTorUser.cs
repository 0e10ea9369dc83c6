/*
 * Wraps a server user's sign-in values as an immutable IUserSource whose details come straight
 * from those values, with no lookup.
 */
using System.Net.Mail;

namespace Oblatix.CyveTor.Shared.Users;

/// <summary>
/// One of the server's own users, signed in by e-mail address and password, with the secrets of
/// the operation at hand.
/// </summary>
public class CyveTorUser(string username, string? displayName = null, string? password = null, string? token = null,
    string? cookieSecret = null, string? lockSecret = null, string? passwordResetSecret = null) : IUserSource
{
    public string UserType => "CyveTor";

    public string UserKey => Username.ToLowerInvariant();

    public string Username { get; } = username;

    public string DisplayName { get; } = displayName ?? username;

    public string? Password { get; } = password;

    public string? Token { get; } = token;

    public string? CookieSecret { get; } = cookieSecret;

    public string? LockSecret { get; } = lockSecret;

    public string? PasswordResetSecret { get; } = passwordResetSecret;

    public DateTime? PasswordResetDate { get; init; }

    public bool ValidateEmail() => MailAddress.TryCreate(Username, out var address) && address.Address == Username;

    /// <summary>
    /// Ignores the timeout and the token and completes at once.
    /// </summary>
    public Task<UserDetails?> GetUserDetailsAsync(TimeSpan timeout, CancellationToken cancellationToken)
        => Task.FromResult<UserDetails?>(new UserDetails(DisplayName, Username));
}
