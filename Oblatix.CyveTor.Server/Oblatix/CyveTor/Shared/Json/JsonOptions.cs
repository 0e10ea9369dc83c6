using System.Text.Json;

namespace Oblatix.CyveTor.Shared.Json;

/// <summary>
/// The JSON of outside services and stored custom data: camel case, names read in any case.
/// </summary>
public static class JsonOptions
{
    public static readonly JsonSerializerOptions Default = new(JsonSerializerDefaults.Web);
}
