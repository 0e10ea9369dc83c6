namespace Oblatix.CyveTor.Server.Mailing.Web.Model;

/// <summary>
/// Recipient lists for a request. WebMailMapper fills only To, with one address in each entry.
/// </summary>
public class WebMailRecipients
{
    public WebMailEmailAddress[]? To { get; set; }

    public WebMailEmailAddress[]? Cc { get; set; }
    public WebMailEmailAddress[]? Bcc { get; set; }
}
