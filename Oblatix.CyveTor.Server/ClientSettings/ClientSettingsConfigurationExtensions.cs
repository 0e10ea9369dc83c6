/*
 * Registers the client settings cache as one shared instance, so a single cached entry and
 * settings subscription serve all requests. Also registers the default settings migration service
 * and its startup service.
 */
using Autofac;
using Oblatix.CyveTor.Server.Settings.Migrations;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.StartupServices;

namespace Oblatix.CyveTor.Server.ClientSettings;

public static class ClientSettingsConfigurationExtensions
{
    public static ContainerBuilder RegisterClientSettings(this ContainerBuilder builder, IGlobalAppSettingsSnapshot appSettingsSnapshot)
    {
        builder
            .RegisterType<ClientSettingsCache>()
            .As<IClientSettingsCache>()
            .SingleInstance();
        builder.RegisterType<DefaultSettingsMigrationService>().SingleInstance();
        builder.RegisterType<MigrateDefaultSettingsStartupService>().As<IStartupService>().SingleInstance();

        return builder;
    }
}
