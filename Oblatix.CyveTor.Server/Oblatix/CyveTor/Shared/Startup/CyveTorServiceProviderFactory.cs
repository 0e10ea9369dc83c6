using Autofac;
using Autofac.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;

namespace Oblatix.CyveTor.Shared.Startup;

/// <summary>
/// The hosts' service provider: an Autofac container holding the framework's registrations and
/// those of <see cref="AutofacConfigurator"/>.
/// </summary>
public class CyveTorServiceProviderFactory : IServiceProviderFactory<ContainerBuilder>
{
    private readonly AutofacServiceProviderFactory _autofac = new();

    public ContainerBuilder CreateBuilder(IServiceCollection services) => _autofac.CreateBuilder(services);

    public IServiceProvider CreateServiceProvider(ContainerBuilder containerBuilder) => _autofac.CreateServiceProvider(containerBuilder);
}
