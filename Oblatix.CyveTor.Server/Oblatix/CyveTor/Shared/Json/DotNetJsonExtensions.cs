using System.Text.Json;

namespace Oblatix.CyveTor.Shared.Json;

public static class DotNetJsonExtensions
{
    /// <summary>
    /// The value as JSON text, written by System.Text.Json.
    /// </summary>
    public static string ToDotNetJson(this object? value, JsonSerializerOptions? options = null) => JsonSerializer.Serialize(value, options);
}
