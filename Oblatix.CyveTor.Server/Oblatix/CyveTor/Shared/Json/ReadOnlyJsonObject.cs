using System.Text.Json;
using Newtonsoft.Json.Linq;

namespace Oblatix.CyveTor.Shared.Json;

/// <summary>
/// A JSON object that cannot be changed; documents keep it as the JSON object itself.
/// </summary>
[Newtonsoft.Json.JsonConverter(typeof(Converter))]
public sealed class ReadOnlyJsonObject
{
    private readonly JsonElement _element;

    private ReadOnlyJsonObject(JsonElement element) => _element = element;

    /// <summary>
    /// Null for the JSON null; text that is not JSON, or not an object, throws.
    /// </summary>
    public static ReadOnlyJsonObject? Parse(string json)
    {
        using var document = JsonDocument.Parse(json);
        return document.RootElement.ValueKind switch
        {
            JsonValueKind.Null => null,
            JsonValueKind.Object => new ReadOnlyJsonObject(document.RootElement.Clone()),
            _ => throw new JsonException("Not a JSON object: " + json)
        };
    }

    /// <summary>
    /// The string value of a property; null when it is missing.
    /// </summary>
    public string? GetString(string propertyName) => _element.TryGetProperty(propertyName, out var value) ? value.GetString() : null;

    public override string ToString() => _element.GetRawText();

    private sealed class Converter : Newtonsoft.Json.JsonConverter<ReadOnlyJsonObject>
    {
        public override void WriteJson(Newtonsoft.Json.JsonWriter writer, ReadOnlyJsonObject? value, Newtonsoft.Json.JsonSerializer serializer)
            => writer.WriteRawValue(value?.ToString() ?? "null");

        public override ReadOnlyJsonObject? ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, ReadOnlyJsonObject? existingValue, bool hasExistingValue, Newtonsoft.Json.JsonSerializer serializer)
            => Parse(JToken.Load(reader).ToString(Newtonsoft.Json.Formatting.None));
    }
}
