/*
 * Sends the account e-mails that lead to a set-password page: activation, forgotten-password reset
 * and locked-user reset. Each public method loads the translation and picks a subject key and a
 * SetPasswordType. SendPasswordSetMailAsync then builds the model with a link from the secret,
 * takes the sender address from the current settings and generates a mail for the single
 * recipient. SendMailWithErrorHandlingAsync sends the mail and records the result on the user when
 * an id is known. Send failures are logged and not rethrown, so callers do not see them.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Shared.Login;
using Oblatix.CyveTor.Server.TranslationServices;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Shared.AppSettings;
using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Server.Mailing.UserAccountMail;

public class UserAccountMail
{
    private readonly GlobalAppSettings _globalAppSettings;
    private readonly TranslationCache _translationCache;
    private readonly MailUrlBuilder _mailUrlBuilder;
    private readonly IMailSender _mailSender;
    private readonly MailGenerator _mailGenerator;
    private readonly ILogger<UserAccountMail> _logger;
    private readonly IUserService _userService;

    public UserAccountMail(
        TranslationCache translationCache, MailUrlBuilder mailUrlBuilder, GlobalAppSettings globalAppSettings,
        IMailSender mailSender, MailGenerator mailGenerator, ILogger<UserAccountMail> logger, IUserService userService)
    {
        _globalAppSettings = globalAppSettings;
        _mailSender = mailSender;
        _mailGenerator = mailGenerator;
        _logger = logger;
        _userService = userService;
        _translationCache = translationCache;
        _mailUrlBuilder = mailUrlBuilder;
    }

    public async Task SendActivationMailAsync(int userId, string recipient, string lockSecret,
        CancellationToken cancellationToken)
    {
        var translation = await _translationCache.GetTranslationAsync(cancellationToken: cancellationToken)
            .ConfigureAwait(false);
        // Activation uses the CreatePassword template, while both reset paths use ResetPassword
        // with the reset subject.
        await SendPasswordSetMailAsync(userId, recipient, lockSecret, translation.Mapper["emailMessage.activationMailSubject"],
            SetPasswordType.CreatePassword, translation, cancellationToken).ConfigureAwait(false);
    }

    public async Task SendPasswordResetMailForForgottenPasswordAsync(string recipient, string passwordResetSecret,
        CancellationToken cancellationToken)
    {
        var translation = await _translationCache.GetTranslationAsync(cancellationToken: cancellationToken)
            .ConfigureAwait(false);
        // There is no user id here, so the user's mail-error state is left unchanged whatever the
        // outcome.
        await SendPasswordSetMailAsync(null, recipient, passwordResetSecret,
            translation.Mapper["emailMessage.passwordResetMailSubject"], SetPasswordType.ResetPassword,
            translation, cancellationToken).ConfigureAwait(false);
    }

    public async Task SendPasswordResetMailForLockedUserAsync(int userId, string recipient, string lockSecret,
        CancellationToken cancellationToken)
    {
        var translation = await _translationCache.GetTranslationAsync(cancellationToken: cancellationToken)
            .ConfigureAwait(false);
        // This call matches the forgotten-password mail but passes the user id, so success or
        // failure is written to that user.
        await SendPasswordSetMailAsync(userId, recipient, lockSecret,
            translation.Mapper["emailMessage.passwordResetMailSubject"],
            SetPasswordType.ResetPassword, translation, cancellationToken).ConfigureAwait(false);
    }

    private async Task SendPasswordSetMailAsync(int? userId, string recipient, string secret, string subject,
        SetPasswordType passwordSetMailTemplateType, Translation translation, CancellationToken cancellationToken)
    {
        // The secret only goes into the link from GetSetPasswordUrl. The model carries the
        // subject, the template type and the translation.
        var model = new UserAccountMailModel(subject, _mailUrlBuilder.GetSetPasswordUrl(secret),
            passwordSetMailTemplateType, translation);
        // A new settings snapshot is taken on each send, so a changed sender address is used from
        // the next mail onward.
        var from = _globalAppSettings.GetSnapshot().GetFromMailAddress();
        var mail = _mailGenerator.GenerateMailMessages(from, new[] { recipient }, model);
        await SendMailWithErrorHandlingAsync(userId, mail, cancellationToken).ConfigureAwait(false);
    }

    private async Task SendMailWithErrorHandlingAsync(int? userId, Mail mail, CancellationToken cancellationToken)
    {
        try
        {
            // throwOnFirstError is true, so the first failed batch stops the send and reaches the
            // catch below.
            await _mailSender.SendAsync(mail, true, cancellationToken).ConfigureAwait(false);
            // A null error clears any failure stored by an earlier attempt.
            if (userId != null)
                await _userService.SetMailErrorAsync(userId.Value, null, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error sending activation mail");
            // The subject of the failed mail is stored as the user's mail error. The exception is
            // swallowed after this.
            if (userId != null)
                await _userService.SetMailErrorAsync(userId.Value, mail.Subject, cancellationToken)
                    .ConfigureAwait(false);
        }
    }
}
