namespace Oblatix.CyveTor.Server.Mailing.Web.Model;

/// <summary>
/// An address with its display name, used for the sender and for each recipient.
/// </summary>
public class WebMailEmailAddress
{
    public string? Email { get; set; }
    public string? Name { get; set; }
}
