using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Oblatix.CyveTor.Shared.Json;

/// <summary>
/// Newtonsoft JSON of outside services: camel case, nulls left out.
/// </summary>
public static class JsonSettings
{
    public static readonly JsonSerializerSettings Default = new()
    {
        ContractResolver = new CamelCasePropertyNamesContractResolver(),
        NullValueHandling = NullValueHandling.Ignore
    };
}
