namespace Oblatix.CyveTor.Shared.Tagging;

/// <summary>
/// How imported tags meet the tags already there: Merge keeps one tag per key.
/// </summary>
public enum TagMode
{
    Merge
}
