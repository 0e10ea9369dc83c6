/*
 * An installed plugin: its spec, its root folder and its state.
 */
namespace Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;

public record InstalledPlugin(PluginSpec Spec, string RootDir, PluginState State);
