/*
 * Lists the signed-in user's notifications and marks them as read. Both actions ask IncludeSystem
 * whether system notifications belong to the set; the answer comes from the configure-plugins
 * right. So listing and marking always pass the same flag for the same user.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Oblatix.CyveTor.Server.Notifications;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.TranslationServices;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.Notifications;

/// <summary>
/// The signed-in user's notifications with their translated text; system notifications go to those
/// who may configure plug-ins, as they link to the connections page.
/// </summary>
[Authorize]
[Route("ui-api/notifications")]
public class NotificationsController(NotificationService notificationService, IUserAccessor userAccessor,
    IAuthorizationTokenAccessor authorizationTokenAccessor, TranslationCache translationCache) : Controller
{
    public record NotificationViewModel(int NotificationId, NotificationType Type, string? UrlPath, string Message, bool IsRead);

    [HttpGet("")]
    public async Task<NotificationViewModel[]> Get(CancellationToken cancellationToken)
    {
        // The translation is loaded once per request and reused for every notification's message.
        var translation = await translationCache.GetTranslationAsync(cancellationToken: cancellationToken);
        var notifications = await notificationService.GetForUserAsync(userAccessor.User.UserId, IncludeSystem(), cancellationToken);
        // Each message is built from its localization key and stored values, using the loaded
        // translation. The text therefore follows the current translation rather than any stored
        // text.
        return notifications.Select(a => new NotificationViewModel(a.NotificationId, a.Type, a.UrlPath,
            NotificationExtensions.GetTranslatedMessageFromValues(translation, a.MessageLocalizationKey, a.KeyValues), a.IsRead)).ToArray();
    }

    [HttpPost("markAsRead")]
    public Task MarkAsRead([FromBody] MarkAsReadNotificationsResource resource, CancellationToken cancellationToken)
        => notificationService.MarkAsReadAsync(userAccessor.User.UserId, IncludeSystem(), resource.NotificationIds, cancellationToken);

    private bool IncludeSystem() => authorizationTokenAccessor.Token.IsAuthorized(Operation.ConfigurePlugins);
}
