/*
 * Names a change-log schema type; record equality compares by this name.
 */
namespace Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;

public sealed record ChangeLogSchemaType(string Name);
