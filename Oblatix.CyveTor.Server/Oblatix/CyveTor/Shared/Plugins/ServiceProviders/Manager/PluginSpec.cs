namespace Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;

/// <summary>
/// A plug-in's spec file (plugin.json in its folder): its id (the first path segment of its files
/// and API), its name, its assembly file and whether it is loaded.
/// </summary>
public record PluginSpec(string Id, string Name, string Assembly, bool Enabled);
