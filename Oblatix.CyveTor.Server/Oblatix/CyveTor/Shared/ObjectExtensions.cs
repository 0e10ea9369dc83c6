/*
 * Serializes any value to JSON with Newtonsoft's default settings.
 */
using Newtonsoft.Json;

namespace Oblatix.CyveTor.Shared;

public static class ObjectExtensions
{
    public static string ToJson(this object? value) => JsonConvert.SerializeObject(value);
}
