using Autofac;
using Autofac.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;

namespace Oblatix.CyveTor.Server.Plugins;

/// <summary>
/// Creates a plug-in's controllers from the plug-in's own services, in a scope of the request;
/// the server's controllers from the request's services.
/// </summary>
public class PluginControllerActivator(PluginManager pluginManager) : IControllerActivator
{
    public object Create(ControllerContext context)
    {
        var controllerType = context.ActionDescriptor.ControllerTypeInfo.AsType();
        var services = context.HttpContext.RequestServices;
        if (pluginManager.GetServiceProvider(controllerType.Assembly) is { } pluginServices)
        {
            var requestScope = pluginServices.BeginLifetimeScope();
            context.HttpContext.Response.RegisterForDisposeAsync(requestScope);
            services = new AutofacServiceProvider(requestScope);
        }

        return ActivatorUtilities.CreateInstance(services, controllerType);
    }

    public void Release(ControllerContext context, object controller) => (controller as IDisposable)?.Dispose();
}
