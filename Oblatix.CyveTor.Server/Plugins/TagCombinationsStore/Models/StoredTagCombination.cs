namespace Oblatix.CyveTor.Server.Plugins.TagCombinationsStore.Models;

/// <summary>
/// One tag combination of a plug-in, with the plug-in's own data about it (JSON).
/// </summary>
public record StoredTagCombination(string[] Tags, string? Notes, string? CustomData);
