/*
 * Picks display text for an exception: a UserDisplayException's key is translated; any other type,
 * subclasses of it included, shows its own Message.
 */
using Oblatix.CyveTor.Server.TranslationServices;

namespace Oblatix.CyveTor.Server.Setup.ErrorMessageHandling;

public static class ErrorMessageHelper
{
    public static string GetMessage(this Exception exception, Translation translation)
        => exception.GetType() == typeof(UserDisplayException)
            ? translation.Mapper[(exception as UserDisplayException)!.TranslationKey]
            : exception.Message;
}
