namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.AddTagDialog;

/// <summary>
/// The user's recent tag combinations (latest first, only approved ones when a tag combination
/// list applies), the approved tag combinations, and the external sources' tag combinations.
/// </summary>
public record GetTagsResponse(RecentTag[] RecentTags, RecentTag[] ApprovedTags, RecentTag[] ExternalSourceTags)
{
    public static readonly GetTagsResponse Empty = new([], [], []);
}
