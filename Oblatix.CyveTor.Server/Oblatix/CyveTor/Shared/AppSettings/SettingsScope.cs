namespace Oblatix.CyveTor.Shared.AppSettings;

/// <summary>
/// One layer of settings: the global layer, or the layer of one user ("User", id).
/// </summary>
public sealed record SettingsScope(string Type, string Id)
{
    public static readonly SettingsScope Global = new("Global", "");
}
