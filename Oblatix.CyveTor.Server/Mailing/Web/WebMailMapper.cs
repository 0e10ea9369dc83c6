/*
 * Splits a Mail into web-mail requests, one for each batch of up to 500 To addresses. Each request
 * is paired with the addresses it covers so the sender can record who received it. Every request
 * repeats the sender, the subject, the HTML body and all attachments. The sequence is lazy, so the
 * work and any file-read errors happen while the caller enumerates it.
 */
using Oblatix.CyveTor.Server.Mailing.Web.Model;
using Oblatix.CyveTor.Shared.Helpers;
using System.Net.Mail;

namespace Oblatix.CyveTor.Server.Mailing.Web;

public static class WebMailMapper
{
    /// <summary>
    /// The largest number of To addresses in a single request.
    /// </summary>
    private const int MaxRecipientBatchCount = 500;

    public static IEnumerable<(WebMail Mail, MailAddress[] MailAddress)> CreateWebMails(this Mail mail)
    {
        // For example, 1,200 recipients give requests of 500, 500 and 200 addresses.
        foreach (var batch in mail.To.Batch(MaxRecipientBatchCount))
            yield return (new WebMail
            {
                From = mail.From.CreateEmailAddress(),
                Recipients = batch.Select(a => a.CreateRecipients()).ToArray(),
                Subject = mail.Subject,
                Contents = new[] { mail.HtmlContent.CreateHtmlContent() },
                Attachments = mail.Attachments.Select(a => a.CreateAttachment()).ToArray()
            }, batch);
    }

    private static WebMailRecipients CreateRecipients(this MailAddress mailAddress)
    {
        return new WebMailRecipients
        {
            To = new[] { mailAddress.CreateEmailAddress() }
        };
    }

    private static WebMailEmailAddress CreateEmailAddress(this MailAddress mailAddress)
    {
        return new WebMailEmailAddress
        {
            Email = mailAddress.Address,
            Name = mailAddress.DisplayName
        };
    }

    private static WebMailContent CreateHtmlContent(this string html)
    {
        return new WebMailContent
        {
            Type = "text/html",
            Value = html
        };
    }


    private static WebMailAttachment CreateAttachment(this Attachment attachment)
    {
        return new WebMailAttachment
        {
            ContentId = attachment.ContentId,
            Content = Convert.ToBase64String(File.ReadAllBytes(attachment.FileName)),
            Type = attachment.ContentType,
            FileName = attachment.Name ?? Path.GetFileName(attachment.FileName),
            Disposition = attachment.IsInline ? "inline" : "attachment"
        };
    }
}
