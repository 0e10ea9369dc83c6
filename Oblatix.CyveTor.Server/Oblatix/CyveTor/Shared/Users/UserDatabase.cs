/*
 * Stores users in the "Users" collection, one document per user id. Every read loads the whole
 * collection, keeps the users that UserDatabaseQuery.Matches accepts and sorts them by id. Saves
 * are serialized: a new user gets the next id, the document is written and UserSaved is published.
 * DeleteAsync removes the document outright, while ServerUser.Delete only sets a flag.
 */
using System.Reactive.Subjects;
using Oblatix.CyveTor.Shared.AsyncHelpers;
using Oblatix.CyveTor.Shared.DocumentDb;

namespace Oblatix.CyveTor.Shared.Users;

/// <summary>
/// The users, one document each by user id.
/// </summary>
public class UserDatabase(DocumentDatabase documentDatabase) : IUserDatabase, IDocumentDatabase, IObservable<UserSaved>
{
    private const string Collection = "Users";
    private readonly AsyncLock _saveLock = new();
    /// <summary>
    /// Observers are called from inside SaveAsync, while the save lock is held.
    /// </summary>
    private readonly Subject<UserSaved> _userSaved = new();

    public async Task<ServerUser[]> GetAsync(UserDatabaseQuery query, CancellationToken cancellationToken)
    {
        var users = new List<ServerUser>();
        await foreach (var document in documentDatabase.GetAsync<ServerUser>(Collection, DocumentQuery.All, cancellationToken).ConfigureAwait(false))
            if (query.Matches(document.Content))
                users.Add(document.Content);
        return users.OrderBy(a => a.UserId).ToArray();
    }

    public async Task<ServerUser> SaveAsync(ServerUser user, CancellationToken cancellationToken)
    {
        // Ids are handed out under the lock, so two new users never get the same one.
        using var _ = await _saveLock.LockAsync(cancellationToken).ConfigureAwait(false);
        if (user.UserId == 0)
        {
            // Users marked as deleted are included, so their ids are not given out again: ids 1, 2
            // and a deleted 3 give 4.
            var users = await GetAsync(UserDatabaseQuery.All with { IncludeMarkedAsDeleted = true }, cancellationToken).ConfigureAwait(false);
            // With no users, DefaultIfEmpty gives 0, so the first user gets id 1.
            user = user with { UserId = users.Select(a => a.UserId).DefaultIfEmpty().Max() + 1 };
        }
        await documentDatabase.SaveAsync(Collection, user.UserId.ToString(), user, cancellationToken).ConfigureAwait(false);
        // Published only after the write has finished.
        _userSaved.OnNext(new UserSaved(user));
        return user;
    }

    public Task DeleteAsync(int userId, CancellationToken cancellationToken)
        => documentDatabase.DeleteAsync(Collection, userId.ToString(), cancellationToken);

    /// <summary>
    /// Uses the All query as it stands, whereas SaveAsync turns on IncludeMarkedAsDeleted
    /// explicitly.
    /// </summary>
    public Task<ServerUser[]> GetAllUsersAsync(CancellationToken cancellationToken) => GetAsync(UserDatabaseQuery.All, cancellationToken);

    public Task<ServerUser[]> GetUsersAsync(CancellationToken cancellationToken, params int[] userIds)
        => GetAsync(UserDatabaseQuery.All.WithUserIds(userIds), cancellationToken);

    public async Task<ServerUser?> GetUserAsync(int userId, CancellationToken cancellationToken)
        => (await GetAsync(UserDatabaseQuery.All.WithUserId(userId), cancellationToken).ConfigureAwait(false)).SingleOrDefault();

    public IDisposable Subscribe(IObserver<UserSaved> observer) => _userSaved.Subscribe(observer);
}
