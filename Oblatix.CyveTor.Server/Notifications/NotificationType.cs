/*
 * Three levels of severity for a notification: info, warning and error.
 */
namespace Oblatix.CyveTor.Server.Notifications;

public enum NotificationType
{
    Info,
    Warning,
    Error,
}
