using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Oblatix.CyveTor.Shared.AutoTags.Dto.Export;

/// <summary>
/// Auto-tag settings as a file takes them elsewhere: the rule sets with their rules, without ids
/// or creation times.
/// </summary>
public sealed record AutoTagExportSettingsDto(AutoTagExportDto[] AutoTags)
{
    public string Serialize() => JsonConvert.SerializeObject(this, Formatting.Indented,
        new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() });
}

public sealed record AutoTagExportDto(string Name, string? Notes, AutoTagExportRuleDto[] Rules);

public sealed record AutoTagExportRuleDto(string SchemaName, string? Query);
