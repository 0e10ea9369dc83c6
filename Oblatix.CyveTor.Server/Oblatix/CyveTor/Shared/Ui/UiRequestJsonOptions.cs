using System.Text.Json;
using System.Text.Json.Serialization;

namespace Oblatix.CyveTor.Shared.Ui;

/// <summary>
/// The JSON of UI requests and responses: camel case, names read in any case, enums as names.
/// </summary>
public static class UiRequestJsonOptions
{
    public static readonly JsonSerializerOptions Default = Create(writeIndented: true);

    public static readonly JsonSerializerOptions DefaultNotIndented = Create(writeIndented: false);

    private static JsonSerializerOptions Create(bool writeIndented) => new(JsonSerializerDefaults.Web)
    {
        WriteIndented = writeIndented,
        Converters = { new JsonStringEnumConverter() }
    };
}
