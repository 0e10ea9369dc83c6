using System;
using System.DirectoryServices;
using Autofac;
using Autofac.Core;
using Autofac.Core.Registration;
using Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;

namespace Oblatix.CyveTor.Server.ActiveDirectory;

public static class ActiveDirectoryConfigurationExtensions
{
    public static ContainerBuilder RegisterActiveDirectory(this ContainerBuilder builder)
    {
        // On Windows the directory API is the machine's forest; elsewhere it is the one a loaded
        // plug-in registers, and resolving it fails while no plug-in does.
        if (OperatingSystem.IsWindows()) {
            builder.RegisterType<WindowsActiveDirectoryApi>().As<IActiveDirectoryApi>().SingleInstance();
        }
        else
        {
            builder.Register(c => FromPlugins(c.Resolve<PluginManager>())).As<IActiveDirectoryApi>();
        }

        return builder;
    }

    /// <summary>
    /// A plug-in's scope also sees this registration of the server's; only a plug-in's own one
    /// (of a class, not of this interface) is taken.
    /// </summary>
    private static IActiveDirectoryApi FromPlugins(PluginManager pluginManager)
        => pluginManager.GetServiceProviders()
               .Where(a => a.ComponentRegistry.TryGetRegistration(new TypedService(typeof(IActiveDirectoryApi)), out var registration)
                           && registration.Activator.LimitType != typeof(IActiveDirectoryApi))
               .Select(a => a.Resolve<IActiveDirectoryApi>())
               .FirstOrDefault()
           ?? throw new InvalidOperationException("No loaded plug-in provides an Active Directory.");
}
