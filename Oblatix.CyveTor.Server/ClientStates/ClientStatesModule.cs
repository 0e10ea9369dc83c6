/*
 * Autofac module that registers one ClientStateContainer shared by all consumers.
 */
using Autofac;

namespace Oblatix.CyveTor.Server.ClientStates;

public class ClientStatesModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<ClientStateContainer>().SingleInstance();
    }
}
