using System.Net.Mail;

namespace Oblatix.CyveTor.Server.Mailing;

/// <summary>
/// A mail to send: HTML content, with attachments read from disk.
/// </summary>
public sealed record Mail(MailAddress From, MailAddress[] To, string Subject, string HtmlContent, Attachment[] Attachments);
