/*
 * Request body for the web mail endpoint. WebMailMapper fills it, one per recipient batch, and
 * WebMailSender serializes it to JSON.
 */
namespace Oblatix.CyveTor.Server.Mailing.Web.Model;

//According to https://docs.microsoft.com/en-us/azure/communication-services/quickstarts/email/send-email
public class WebMail
{
    public WebMailEmailAddress? From { get; set; }

    public WebMailEmailAddress? ReplyTo { get; set; }

    public WebMailRecipients[]? Recipients { get; set; }

    public string? Subject { get; set; }

    public WebMailContent[]? Contents { get; set; }

    public WebMailAttachment[]? Attachments { get; set; }
}
