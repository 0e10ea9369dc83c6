/*
 * Carries a translation key for a user-facing message, which ErrorMessageHelper.GetMessage looks
 * up; the key-only constructor leaves Message at the default exception text.
 */
namespace Oblatix.CyveTor.Server.Setup.ErrorMessageHandling;

[Serializable]
public class UserDisplayException : Exception
{
    public UserDisplayException(string translationKey)
    {
        TranslationKey = translationKey;
    }

    public UserDisplayException(string message, string translationKey)
        : base(message)
    {
        TranslationKey = translationKey;
    }

    public UserDisplayException(string message, string translationKey, Exception inner)
        : base(message, inner)
    {
        TranslationKey = translationKey;
    }

    public string TranslationKey { get; }
}
