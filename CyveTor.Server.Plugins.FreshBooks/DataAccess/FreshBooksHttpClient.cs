/*
 * Sends one request to the FreshBooks API and returns the response body as a JsonNode, or null
 * when the body is empty. The base address is read from the settings on each call, and request
 * bodies are serialized with the shared snake_case options.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using CyveTor.Server.Plugins.FreshBooks.Settings;
using Oblatix.CyveTor.Shared.AppSettings;

namespace CyveTor.Server.Plugins.FreshBooks.DataAccess;

/// <summary>
/// Sends requests to the FreshBooks API at the address in the settings, with snake_case JSON, and
/// reads the JSON answer; a failed request throws.
/// </summary>
public class FreshBooksHttpClient(IHttpClientFactory httpClientFactory, GlobalAppSettings appSettings)
{
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    public async Task<JsonNode?> SendAsync(HttpMethod method, string path, object? body, string? accessToken, CancellationToken cancellationToken)
    {
        // Trimming the trailing slash avoids a double slash: a base ending in "/" plus
        // "/auth/oauth/token" still yields a single slash.
        using var request = new HttpRequestMessage(method, appSettings.GetSnapshot().GetFreshBooksApiUrl().TrimEnd('/') + path);
        if (body != null)
            request.Content = JsonContent.Create(body, body.GetType(), options: Json);
        if (accessToken != null)
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        using var response = await httpClientFactory.CreateClient().SendAsync(request, cancellationToken).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        var text = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
        // A response with no body returns null, so callers that expect JSON use the null-forgiving
        // operator.
        return text.Length == 0 ? null : JsonNode.Parse(text);
    }
}
