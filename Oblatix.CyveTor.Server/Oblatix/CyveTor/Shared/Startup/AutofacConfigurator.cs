using Autofac;
using Autofac.Core;
using Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.General;
using Oblatix.CyveTor.Server.TranslationServices;
using Oblatix.CyveTor.Server.Web;
using Oblatix.CyveTor.Server.Web.ScopedTasks;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.StartupServices;

namespace Oblatix.CyveTor.Shared.Startup;

/// <summary>
/// The registrations both hosts share, then the host's own modules.
/// </summary>
public class AutofacConfigurator(GlobalAppSettings appSettings, ServerStartupArguments startupArguments)
{
    public void ConfigureBuilder(ContainerBuilder builder, IEnumerable<IModule>? hostModules)
    {
        builder.RegisterInstance(appSettings);
        builder.RegisterInstance(startupArguments);
        // A snapshot is taken for each resolve, so a service sees the settings of its own time.
        builder.Register(_ => appSettings.GetSnapshot()).As<IGlobalAppSettingsSnapshot>();
        builder.Register(c => new WebHostConfiguration(c.Resolve<IGlobalAppSettingsSnapshot>()));
        builder.RegisterType<StartupServiceController>().SingleInstance();
        builder.RegisterType<ScopedTaskRunner>().As<IScopedTaskRunner>().SingleInstance();
        builder.RegisterType<TranslationCache>().SingleInstance();
        builder.RegisterType<LanguagesEnumerator>().SingleInstance();

        foreach (var module in hostModules ?? [])
            builder.RegisterModule(module);
    }
}
