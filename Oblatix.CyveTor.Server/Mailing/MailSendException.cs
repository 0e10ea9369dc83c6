using System.Net.Mail;

namespace Oblatix.CyveTor.Server.Mailing;

/// <summary>
/// A mail that did not reach every recipient: the errors, and the recipients it did reach.
/// </summary>
public class MailSendException(IEnumerable<Exception> exceptions, IEnumerable<MailAddress> successfullySentTo)
    : AggregateException("The mail could not be sent to every recipient.", exceptions)
{
    public MailAddress[] SuccessfullySentTo { get; } = successfullySentTo.ToArray();
}
