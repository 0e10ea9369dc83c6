namespace Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;

/// <summary>
/// What a timeline records, such as the applications used or the tags set.
/// </summary>
public sealed record ChangeLogSchema(ChangeLogSchemaType Type);
