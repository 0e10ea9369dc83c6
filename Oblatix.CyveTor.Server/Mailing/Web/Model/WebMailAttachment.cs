/*
 * One attachment in the request. WebMailMapper puts the file bytes as Base64 in Content and sets
 * Disposition to inline or attachment.
 */
namespace Oblatix.CyveTor.Server.Mailing.Web.Model;

public class WebMailAttachment
{
    public string? ContentId { get; set; }

    public string? Content { get; set; }

    public string? Type { get; set; }

    public string? FileName { get; set; }

    public string? Disposition { get; set; }
}
