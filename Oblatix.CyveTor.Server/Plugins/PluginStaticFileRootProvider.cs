/*
 * Maps each enabled plugin id, ignoring case, to the wwwroot folder under its root directory, and
 * gives null for other ids. The map is built on the first GetRoot call and kept afterwards, so
 * later state changes are not seen.
 */
using Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;

namespace Oblatix.CyveTor.Server.Plugins;

public class PluginStaticFileRootProvider
{
    private readonly Lazy<Dictionary<string, string>> _roots;

    public PluginStaticFileRootProvider(PluginManager pluginManager)
    {
        _roots = new Lazy<Dictionary<string, string>>(() => pluginManager.GetInstalledPlugins()
            .Where(a => a.State == PluginState.Enabled)
            .ToDictionary(a => a.Spec.Id, a => Path.Combine(a.RootDir, "wwwroot"),
                StringComparer.OrdinalIgnoreCase));
    }

    public string? GetRoot(string pluginId) => _roots.Value.GetValueOrDefault(pluginId);
}
