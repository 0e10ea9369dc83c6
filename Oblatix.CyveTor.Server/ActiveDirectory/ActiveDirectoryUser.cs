using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.ActiveDirectory;

/// <summary>
/// A directory user: a Windows account by its SID, with its account name (DOMAIN\name), display
/// name and e-mail.
/// </summary>
public record ActiveDirectoryUser(string Sid, string Username, string Name, string? Email) : IUserSource
{
    public string UserType => "Windows";

    public string UserKey => Sid;

    public Task<UserDetails?> GetUserDetailsAsync(TimeSpan timeout, CancellationToken cancellationToken) => Task.FromResult<UserDetails?>(new UserDetails(Name, Email));
}
