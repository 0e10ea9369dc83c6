/*
 * A list item for an auto tag: its id, its name and how many rules it holds.
 */
using Oblatix.CyveTor.Shared.AutoTags;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

public record AutoTagModel(string Id, string Name, int RuleCount)
{
    public static AutoTagModel CreateFromAutoTag(AutoTag autoTag) => new(autoTag.Id, autoTag.Name, autoTag.Rules.Length);
}
