/*
 * Well-known change-log schemas, each identified by a type name, plus a lookup from those names to
 * display text.
 */
namespace Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;

public static class ChangeLogSchemas
{
    public static readonly ChangeLogSchema Application = new(new("CyveTor/Applications"));
    public static readonly ChangeLogSchema Document = new(new("CyveTor/Documents"));
    public static readonly ChangeLogSchema ComputerUsage = new(new("CyveTor/ComputerUsage"));
    public static readonly ChangeLogSchema Tag = new(new("CyveTor/Tags"));
    public static readonly ChangeLogSchema AutoTag = new(new("CyveTor/AutoTags"));

    /// <summary>
    /// Keyed by each schema's type name. It is declared after the schema fields because static
    /// initializers run in textual order; placed earlier, its Name lookups would meet null fields.
    /// </summary>
    private static readonly Dictionary<string, string> DisplayNames = new()
    {
        { Application.Type.Name, "Applications" },
        { Document.Type.Name, "Documents" },
        { ComputerUsage.Type.Name, "Computer usage" },
        { Tag.Type.Name, "Tags" },
        { AutoTag.Type.Name, "Auto tags" },
    };

    /// <summary>
    /// The display name of a known schema name, else null.
    /// </summary>
    public static string? GetDisplayName(string schemaName) => DisplayNames.GetValueOrDefault(schemaName);
}
