/*
 * Carries the ids of the notifications a client asks to mark as read.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.Notifications;

public record MarkAsReadNotificationsResource(int[] NotificationIds);
