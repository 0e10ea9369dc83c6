/*
 * Registers the Asana plug-in's services in its Autofac module, each as one shared instance, and
 * gives the plug-in's id and icon name. ConnectionProvider has a single registration that is
 * exposed under both connection interfaces, so both of them resolve to the same object.
 */
using Autofac;
using CyveTor.Server.Plugins.Asana.Authentication;
using CyveTor.Server.Plugins.Asana.DataAccess;
using CyveTor.Server.Plugins.Asana.Settings;
using Oblatix.CyveTor.Server.Plugins.Connections;

namespace CyveTor.Server.Plugins.Asana;

/// <summary>
/// The Asana plug-in: its id and icon, and the module registering its classes in the plug-in's
/// own scope.
/// </summary>
public class AsanaPlugin : Module
{
    /// <summary>
    /// Both the id and the icon name are "asana". ConnectionProvider passes IconName on every card
    /// it builds.
    /// </summary>
    public const string Id = "asana";
    public const string IconName = "asana";

    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<ConnectionProvider>().As<IConnectionProvider>().As<IConnectionConfigurationProvider>().SingleInstance();
        builder.RegisterType<SettingsService>().SingleInstance();
        builder.RegisterType<AuthenticationSessionService>().SingleInstance();
        builder.RegisterType<ServerAuthenticationService>().SingleInstance();
        builder.RegisterType<DataAccessApi>().SingleInstance();
        builder.RegisterType<DataProvider>().SingleInstance();
        builder.RegisterType<AsanaTagCombinationsUpdater>().SingleInstance();
    }
}
