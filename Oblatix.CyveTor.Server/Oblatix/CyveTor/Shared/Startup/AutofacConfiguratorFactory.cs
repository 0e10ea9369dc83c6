/*
 * Builds an AutofacConfigurator by handing the global app settings and the server's startup
 * arguments straight to its constructor.
 */
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Shared.Startup;

public static class AutofacConfiguratorFactory
{
    public static AutofacConfigurator Create(GlobalAppSettings appSettings, ServerStartupArguments startupArguments)
        => new(appSettings, startupArguments);
}
