using System.Collections.Concurrent;
using System.Reflection;
using Autofac;
using Newtonsoft.Json;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;

/// <summary>
/// The plug-ins installed in the plug-ins folder ("pluginsDir", by default "Plugins" beside the
/// executable), one folder each with its spec file, and the service provider of each loaded one.
/// </summary>
public class PluginManager(GlobalAppSettings appSettings)
{
    public const string SpecFileName = "plugin.json";

    private readonly ConcurrentDictionary<string, (Assembly Assembly, ILifetimeScope Services)> _loaded = new(StringComparer.OrdinalIgnoreCase);

    public InstalledPlugin[] GetInstalledPlugins()
    {
        var root = appSettings.GetSnapshot().PluginsDir();
        if (!Directory.Exists(root)) return [];
        return Directory.GetDirectories(root).Order(StringComparer.Ordinal)
            .Where(dir => File.Exists(Path.Combine(dir, SpecFileName)))
            .Select(Read).ToArray();
    }

    public void SetLoaded(string pluginId, Assembly assembly, ILifetimeScope services) => _loaded[pluginId] = (assembly, services);

    public bool IsLoaded(string pluginId) => _loaded.ContainsKey(pluginId);

    /// <summary>
    /// The services of the loaded plug-in whose assembly this is; null for other assemblies.
    /// </summary>
    public ILifetimeScope? GetServiceProvider(Assembly assembly)
        => _loaded.Values.Where(a => a.Assembly == assembly).Select(a => a.Services).FirstOrDefault();

    /// <summary>
    /// The services of every loaded plug-in.
    /// </summary>
    public IEnumerable<ILifetimeScope> GetServiceProviders() => _loaded.Values.Select(a => a.Services);

    private static InstalledPlugin Read(string dir)
    {
        var spec = JsonConvert.DeserializeObject<PluginSpec>(File.ReadAllText(Path.Combine(dir, SpecFileName)))!;
        return new InstalledPlugin(spec, dir, spec.Enabled ? PluginState.Enabled : PluginState.Disabled);
    }
}
