using Oblatix.CyveTor.Shared.AutoTags;
using Oblatix.CyveTor.Shared.TranslationServices;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

/// <summary>
/// A rule set at its place in the settings, with the translated names of its rules' timelines.
/// </summary>
public record GetAutoTagSettingsAutoTagModel(string Id, string Name, string? Notes, int Order, AutoTagRule[] Rules, string[] RuleTimelineNames)
{
    public static GetAutoTagSettingsAutoTagModel Create(AutoTag autoTag, int order, ITranslation translation)
        => new(autoTag.Id, autoTag.Name, autoTag.Notes, order, autoTag.Rules,
            autoTag.Rules.Select(a => translation.Mapper.GetValueOrDefault(a.Timeline.SchemaName) ?? a.Timeline.SchemaName).ToArray());

    public AutoTag CreateAutoTag() => new(Id, Name, Notes, Rules);
}
