using Newtonsoft.Json.Linq;

namespace Oblatix.CyveTor.Shared.Timelines.ChangeLogs;

/// <summary>
/// The field values of a timeline entity by field name.
/// </summary>
public sealed class EntityValues : Dictionary<string, object>
{
    public static EntityValues CreateNonNullValues(KeyValuePair<string, object>[] values)
    {
        var entityValues = new EntityValues();
        foreach (var (key, value) in values.Where(a => a.Value != null))
            entityValues[key] = value;
        return entityValues;
    }

    /// <summary>
    /// The field's value as T, also after the values were read back from JSON; default when missing.
    /// </summary>
    public T? Get<T>(string key) => TryGetValue(key, out var value) && value != null ? JToken.FromObject(value).ToObject<T>() : default;

    /// <summary>
    /// A copy with the field set, or removed for a null value.
    /// </summary>
    public EntityValues With(string key, object? value)
        => CreateNonNullValues(this.Where(a => a.Key != key).Append(new KeyValuePair<string, object>(key, value!)).ToArray());
}
