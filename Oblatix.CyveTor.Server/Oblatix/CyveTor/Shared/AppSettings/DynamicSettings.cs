/*
 * Holds settings as a JSON object tree and reads or edits them by dotted key. Every key passes
 * through ToPath, which quotes each segment, so SelectToken takes it as a literal property name.
 * Update, Remove and Merge deep-clone the root and wrap the clone in a new instance, so an
 * existing instance, Empty included, never changes.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Oblatix.CyveTor.Shared.AppSettings;

/// <summary>
/// Immutable JSON settings tree addressed by dotted keys ("web.host.portNumber"); every change
/// returns a new instance.
/// </summary>
public sealed class DynamicSettings
{
    public static readonly DynamicSettings Empty = new(new JObject());

    private static readonly JsonSerializer Serializer = JsonSerializer.CreateDefault();

    private readonly JObject _root;

    public DynamicSettings(string? json)
        : this(string.IsNullOrWhiteSpace(json) ? new JObject() : JObject.Parse(json))
    {
    }

    private DynamicSettings(JObject root)
    {
        _root = root;
    }

    public T? Get<T>(string key)
    {
        var token = Find(key);
        // A missing key and an explicit JSON null both return default(T).
        return token is null || token.Type == JTokenType.Null ? default : token.ToObject<T>(Serializer);
    }

    public bool Contains(string key) => Find(key) is not null;

    public IEnumerable<string> GetRootKeys() => _root.Properties().Select(p => p.Name).ToArray();

    public DynamicSettings Update(string key, object? value)
    {
        var root = (JObject)_root.DeepClone();
        var parts = key.Split('.');
        var parent = root;
        // Walks every segment but the last and puts an empty object in place of any missing or
        // non-object value. For example, "a.b.c" on {"a":1} becomes {"a":{"b":{"c":value}}}.
        foreach (var part in parts[..^1])
        {
            if (parent[part] is not JObject child)
            {
                child = new JObject();
                parent[part] = child;
            }
            parent = child;
        }
        // A null value is stored as JSON null, so afterwards the key exists for Contains while Get
        // returns default.
        parent[parts[^1]] = value is null ? JValue.CreateNull() : JToken.FromObject(value, Serializer);
        return new DynamicSettings(root);
    }

    /// <summary>
    /// Like <see cref="Update"/>, but a null value leaves the settings as they are (the same instance).
    /// </summary>
    public DynamicSettings UpdateOrNull(string key, object? value) => value is null ? this : Update(key, value);

    public DynamicSettings Remove(string key)
    {
        // A missing key returns this same instance, without a clone.
        if (Find(key) is null) return this;
        var root = (JObject)_root.DeepClone();
        // Removing the parent JProperty drops the key together with its value, not just the value.
        root.SelectToken(ToPath(key))!.Parent!.Remove();
        return new DynamicSettings(root);
    }

    /// <summary>
    /// Values of <paramref name="other"/> win; objects are merged key by key.
    /// </summary>
    public DynamicSettings Merge(DynamicSettings other)
    {
        var root = (JObject)_root.DeepClone();
        // Arrays in other replace arrays here as a whole. A null in other overwrites the value
        // here.
        root.Merge(other._root, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace, MergeNullValueHandling = MergeNullValueHandling.Merge });
        return new DynamicSettings(root);
    }

    public DynamicSettings Merge(string json) => Merge(new DynamicSettings(json));

    public string Serialize() => _root.ToString(Formatting.Indented);

    public override string ToString() => Serialize();

    private JToken? Find(string key) => _root.SelectToken(ToPath(key));

    /// <summary>
    /// "web.host" becomes ['web'].['host'].
    /// </summary>
    private static string ToPath(string key) => string.Join(".", key.Split('.').Select(p => $"['{p}']"));
}
