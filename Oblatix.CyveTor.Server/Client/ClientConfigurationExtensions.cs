/*
 * Registers one singleton ClientContextAccessor under both interfaces, so scopes created by the
 * middleware are visible to every context reader.
 */
using Autofac;

namespace Oblatix.CyveTor.Server.Client;

public static class ClientConfigurationExtensions
{
    public static ContainerBuilder RegisterClient(this ContainerBuilder builder)
    {
        builder
            .RegisterType<ClientContextAccessor>()
            .As<IClientContextScopeFactory>()
            .As<IClientContextAccessor>()
            .SingleInstance();
        
        return builder;
    }
}
