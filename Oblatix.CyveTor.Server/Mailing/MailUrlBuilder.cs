using Microsoft.AspNetCore.Http;
using Oblatix.CyveTor.Server.Web;

namespace Oblatix.CyveTor.Server.Mailing;

/// <summary>
/// Links in mails: on the host the current request came in on, else on the configured host.
/// </summary>
public class MailUrlBuilder(IHttpContextAccessor httpContextAccessor, WebHostConfiguration webHostConfiguration)
{
    /// <summary>
    /// Where the user sets a password (activation or reset) with the mail's secret.
    /// </summary>
    public string GetSetPasswordUrl(string secret)
    {
        var path = "/ui-api/login/setPassword?secret=" + Uri.EscapeDataString(secret);
        return httpContextAccessor.HttpContext?.Request.GetAbsoluteUrl(path) ?? webHostConfiguration.Url + path;
    }
}
