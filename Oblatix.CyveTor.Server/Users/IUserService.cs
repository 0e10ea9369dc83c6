/*
 * Declares the user operations the server relies on. These cover finding, getting-or-creating and
 * creating users from a user source, unlocking and hard password resets, and recording mail
 * errors. They also set primary teams, refresh details from Active Directory, and check which
 * operations a current user may perform on given users, singly or for many users at once.
 */
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users;

public interface IUserService
{
    Task<ServerUser?> GetAsync(IUserSource userSource, CancellationToken cancellationToken);

    Task<GetOrCreateUserResult> GetOrCreateUserAsync(IUserSource userSource, CancellationToken cancellationToken);

    Task<ServerUser?> CreateUserAsync(IUserSource cyveTorUser, CancellationToken cancellationToken);

    Task<ServerUser?> UnlockUserAsync(IUserSource user, CancellationToken cancellationToken);

    Task<ServerUser?> ResetPasswordHardAsync(CyveTorUser cyveTorUser, CancellationToken cancellationToken);

    Task SetMailErrorAsync(int userId, string? mailError, CancellationToken cancellationToken);

    Task<ServerUser?> SetPrimaryTeamAsync(int userId, int? primaryTeamId, CancellationToken cancellationToken = default);

    Task UpdateUserDetailsFromActiveDirectoryAsync(IEnumerable<ServerUser> users, CancellationToken cancellationToken);

    Task<bool> CheckAllowedOperationsAsync(ServerUser user, int currentUserId, ServerUserOperation serverUserOperation, CancellationToken cancellationToken = default);

    Task<Dictionary<int, IReadOnlySet<ServerUserOperation>>> GetAllowedOperationsAsync(IEnumerable<ServerUser> users, int currentUserId, CancellationToken cancellationToken = default);
}
