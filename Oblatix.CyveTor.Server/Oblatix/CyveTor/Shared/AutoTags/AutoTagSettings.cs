namespace Oblatix.CyveTor.Shared.AutoTags;

/// <summary>
/// An auto-tag timeline's rule sets, in their order.
/// </summary>
public sealed record AutoTagSettings(AutoTag[] AutoTags)
{
    public static readonly AutoTagSettings Default = new([]);
}
