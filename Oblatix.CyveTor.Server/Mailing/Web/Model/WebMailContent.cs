/*
 * One body part of the request. WebMailMapper only ever sends a text/html entry.
 */
namespace Oblatix.CyveTor.Server.Mailing.Web.Model;

public class WebMailContent
{
    public string? Type { get; set; }

    public string? Value { get; set; }
}
