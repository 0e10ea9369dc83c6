using Oblatix.CyveTor.Shared.AutoTags;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

/// <summary>
/// A rule set in the find/replace dialog, with the names of the rule sets it applies to.
/// </summary>
public record ReplaceAutoTagModel(string Id, string Name, string? Notes, int Order, AutoTagRule[] Rules, string[] ApplyToTheseAutoTags)
{
    /// <summary>
    /// The rules, of the timeline and query, that the model lacks.
    /// </summary>
    public static AutoTagRule[] GetUniqueRules(ReplaceAutoTagModel model, AutoTagRule[] rules)
        => rules.Where(a => !model.Rules.Any(b => b.Timeline == a.Timeline && b.Query == a.Query)).ToArray();
}
