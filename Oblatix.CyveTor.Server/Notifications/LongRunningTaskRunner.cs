/*
 * Runs background work under an in-progress notification and reports its end. StartAndForget
 * registers a cancellation source under the notification's cancel key, cancelling any task still
 * holding that key, and starts RunAsync on the thread pool. RunAsync creates the notification,
 * runs the task, turns failures into an error notification, releases the key and marks the
 * in-progress notification read.
 */
using System.Collections.Concurrent;

namespace Oblatix.CyveTor.Server.Notifications;

/// <summary>
/// Runs a task in the background under a notification: the notification is created when the task
/// starts and marked read when it ends; a failure adds an error notification with the error text.
/// A task started with the cancel key of a running one cancels that one.
/// </summary>
public class LongRunningTaskRunner(NotificationService notificationService, ILogger<LongRunningTaskRunner> logger)
{
    private readonly ConcurrentDictionary<string, CancellationTokenSource> _running = new();

    public void StartAndForget(int userId, string notificationKey, string messageLocalizationKey, string errorLocalizationKey,
        string? urlPath, Func<CancellationToken, Task> task)
        => StartAndForget(CreateNotification.UserInProgress(userId, notificationKey, urlPath, null, messageLocalizationKey, errorLocalizationKey), task);

    public void StartAndForget(CreateNotification notification, Func<CancellationToken, Task> task)
    {
        var cancellation = new CancellationTokenSource();
        if (notification.CancelKey is { } cancelKey)
            _running.AddOrUpdate(cancelKey, cancellation, (_, previous) =>
            {
                previous.Cancel();
                return cancellation;
            });
        _ = Task.Run(() => RunAsync(notification, task, cancellation));
    }

    private async Task RunAsync(CreateNotification notification, Func<CancellationToken, Task> task, CancellationTokenSource cancellation)
    {
        Notification? inProgress = null;
        try
        {
            // If creating the notification fails, inProgress stays null and only the error
            // notification follows.
            inProgress = await notificationService.CreateAsync(notification, CancellationToken.None).ConfigureAwait(false);
            await task(cancellation.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (cancellation.IsCancellationRequested)
        {
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Background task {Key} failed", notification.NotificationKey);
            // The error notification keeps the original's fields but switches to the error type
            // and the error key, falling back to the message key.
            await notificationService.CreateAsync(notification with
            {
                Type = NotificationType.Error,
                MessageLocalizationKey = notification.ErrorLocalizationKey ?? notification.MessageLocalizationKey
            }, CancellationToken.None).ConfigureAwait(false);
        }
        finally
        {
            if (notification.CancelKey is { } cancelKey)
                _running.TryRemove(new KeyValuePair<string, CancellationTokenSource>(cancelKey, cancellation));
        }

        if (inProgress is not null)
            await notificationService.MarkAsReadAsync(notification.UserId ?? 0, notification.UserId is null, [inProgress.NotificationId], CancellationToken.None).ConfigureAwait(false);
    }
}
