namespace Oblatix.CyveTor.Shared.Users;

/// <summary>
/// A sign-in identity: a Windows account or a server user, with the details to create its user.
/// </summary>
public interface IUserSource
{
    string UserType { get; }

    string UserKey { get; }

    string? Username { get; }

    Task<UserDetails?> GetUserDetailsAsync(TimeSpan timeout, CancellationToken cancellationToken);
}
