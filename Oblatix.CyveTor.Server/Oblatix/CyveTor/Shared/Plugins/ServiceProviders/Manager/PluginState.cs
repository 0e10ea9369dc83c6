/*
 * Whether an installed plugin is switched off or on.
 */
namespace Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;

public enum PluginState
{
    Disabled,
    Enabled,
}
