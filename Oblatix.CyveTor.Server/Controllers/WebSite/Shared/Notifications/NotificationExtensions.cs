/*
 * Builds a notification's display text by looking the key up in the translation mapper, falling
 * back to the key itself when it is absent, then replacing each placeholder key with its value.
 */
using Oblatix.CyveTor.Server.TranslationServices;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.Notifications;

public class NotificationExtensions
{
    public static string GetTranslatedMessageFromValues(Translation translation, string contentTranslationKey,
        IReadOnlyDictionary<string, string>? translationValues)
    {
        var contentText = translation.Mapper.GetValueOrDefault(contentTranslationKey) ?? contentTranslationKey;
        if (translationValues != null)
        {
            // Each replacement runs on the output of the previous one, so text "{n} files" with
            // {"{n}": "3"} becomes "3 files".
            contentText = translationValues.Aggregate(contentText,
                (a, c) => a.Replace(c.Key, c.Value));
        }

        return contentText;
    }
}
