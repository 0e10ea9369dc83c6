/*
 * Copies auto tag settings into export DTOs. Each tag keeps its name, notes and rules, and each
 * rule becomes a timeline schema name with its query.
 */
namespace Oblatix.CyveTor.Shared.AutoTags.Dto.Export;

public static class AutoTagSettingsExportExtensions
{
    public static AutoTagExportSettingsDto CreateExportSettingsDto(this AutoTagSettings settings)
        => new(settings.AutoTags.Select(a => new AutoTagExportDto(a.Name, a.Notes,
            a.Rules.Select(r => new AutoTagExportRuleDto(r.Timeline.SchemaName, r.Query)).ToArray())).ToArray());
}
