/*
 * Sends a built mail, optionally throwing at the first error.
 */
namespace Oblatix.CyveTor.Server.Mailing;

public interface IMailSender
{
    Task SendAsync(Mail mail, bool throwOnFirstError = false, CancellationToken cancellationToken = default);
}
