using Microsoft.AspNetCore.Http;

namespace Oblatix.CyveTor.Server.Web;

public static class HttpRequestUrlExtensions
{
    /// <summary>
    /// The path as an absolute URL on the host and scheme the request came in on.
    /// </summary>
    public static string GetAbsoluteUrl(this HttpRequest request, string path)
        => $"{request.Scheme}://{request.Host}{request.PathBase}{path}";

    /// <summary>
    /// The URLs the path can be reached at: through the request's host and through the configured host.
    /// </summary>
    public static string[] GetPossibleUrls(this HttpRequest request, WebHostConfiguration configuration, string path)
        => new[] { request.GetAbsoluteUrl(path), configuration.Url + path }.Distinct().ToArray();
}
