using Oblatix.CyveTor.Shared.AsyncHelpers;
using Oblatix.CyveTor.Shared.DocumentDb;

namespace Oblatix.CyveTor.Server.Notifications;

/// <summary>
/// The users' notifications, one document each by notification id.
/// </summary>
public class NotificationService(DocumentDatabase documentDatabase) : IDocumentDatabase
{
    private const string Collection = "Notifications";
    private readonly AsyncLock _saveLock = new();

    public async Task<Notification> CreateAsync(CreateNotification create, CancellationToken cancellationToken)
    {
        // Ids are handed out under the lock, so two notifications never get the same one.
        using var _ = await _saveLock.LockAsync(cancellationToken).ConfigureAwait(false);
        var id = (await GetAllAsync(cancellationToken).ConfigureAwait(false)).Select(a => a.NotificationId).DefaultIfEmpty().Max() + 1;
        var notification = new Notification(id, create.UserId, create.NotificationKey, create.Type, create.UrlPath,
            create.MessageLocalizationKey, create.KeyValues);
        await documentDatabase.SaveAsync(Collection, id.ToString(), notification, cancellationToken).ConfigureAwait(false);
        return notification;
    }

    /// <summary>
    /// The user's own notifications, with the system ones when <paramref name="includeSystem"/>.
    /// </summary>
    public async Task<Notification[]> GetForUserAsync(int userId, bool includeSystem, CancellationToken cancellationToken)
        => (await GetAllAsync(cancellationToken).ConfigureAwait(false))
            .Where(a => a.UserId == userId || (includeSystem && a.UserId == null)).ToArray();

    /// <summary>
    /// Of the given ids, only those <see cref="GetForUserAsync"/> gives the user are marked.
    /// </summary>
    public async Task MarkAsReadAsync(int userId, bool includeSystem, int[] notificationIds, CancellationToken cancellationToken)
    {
        foreach (var notification in await GetForUserAsync(userId, includeSystem, cancellationToken).ConfigureAwait(false))
            if (notificationIds.Contains(notification.NotificationId) && !notification.IsRead)
                await documentDatabase.SaveAsync(Collection, notification.NotificationId.ToString(), notification with { IsRead = true }, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Whether any notification with this key is kept, read or not.
    /// </summary>
    public async Task<bool> NotificationExistsAsync(string notificationKey, CancellationToken cancellationToken)
        => (await GetAllAsync(cancellationToken).ConfigureAwait(false)).Any(a => a.NotificationKey == notificationKey);

    public async Task DeleteAllForUser(int userId, CancellationToken cancellationToken)
    {
        foreach (var notification in await GetForUserAsync(userId, false, cancellationToken).ConfigureAwait(false))
            await documentDatabase.DeleteAsync(Collection, notification.NotificationId.ToString(), cancellationToken).ConfigureAwait(false);
    }

    private async Task<Notification[]> GetAllAsync(CancellationToken cancellationToken)
    {
        var notifications = new List<Notification>();
        await foreach (var document in documentDatabase.GetAsync<Notification>(Collection, DocumentQuery.All, cancellationToken).ConfigureAwait(false))
            notifications.Add(document.Content);
        return notifications.OrderBy(a => a.NotificationId).ToArray();
    }
}
