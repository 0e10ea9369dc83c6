namespace Oblatix.CyveTor.Shared.Tags.Labels;

/// <summary>
/// Tags that label a tag combination rather than name work.
/// </summary>
public static class TagLabels
{
    public const string Billable = "Billable";
}
