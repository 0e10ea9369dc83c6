using Oblatix.CyveTor.Shared.DocumentDb;

namespace Oblatix.CyveTor.Server.Notifications;

/// <summary>
/// The users' notifications, one document each.
/// </summary>
public class NotificationService(DocumentDatabase documentDatabase) : IDocumentDatabase
{
    private const string Collection = "Notifications";

    public Task CreateAsync(Notification notification, CancellationToken cancellationToken)
        => documentDatabase.SaveAsync(Collection, notification.NotificationId, notification, cancellationToken);

    public async Task DeleteAllForUser(int userId, CancellationToken cancellationToken)
    {
        var notifications = new List<Notification>();
        await foreach (var document in documentDatabase.GetAsync<Notification>(Collection, DocumentQuery.All, cancellationToken).ConfigureAwait(false))
            if (document.Content.UserId == userId)
                notifications.Add(document.Content);
        foreach (var notification in notifications)
            await documentDatabase.DeleteAsync(Collection, notification.NotificationId, cancellationToken).ConfigureAwait(false);
    }
}
