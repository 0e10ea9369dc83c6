using System.Reflection;
using Autofac;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Authorization.Policy;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Server.Ui;

public static class UiConfigurationExtensions
{
    /// <summary>
    /// The middleware reads route data, so this has to be placed after routing has matched an
    /// endpoint.
    /// </summary>
    public static IApplicationBuilder UseUi(this IApplicationBuilder app)
    {
        return app.UseMiddleware<UiRequestAuthenticationMiddleware>();
    }

    /// <summary>
    /// The mediator lives per lifetime scope, so that it resolves a web request's handlers from
    /// that request's scope.
    /// </summary>
    public static ContainerBuilder RegisterUi(this ContainerBuilder builder)
    {
        builder.RegisterType<RequestTypeCache>().SingleInstance();
        builder.RegisterType<Mediator>().As<IMediator>().InstancePerLifetimeScope();
        return builder.RegisterRequestHandlers(MainAssembly.Current);
    }

    /// <summary>
    /// Every request handler of the assembly: the server's own, and a plug-in's when it is loaded.
    /// </summary>
    public static ContainerBuilder RegisterRequestHandlers(this ContainerBuilder builder, Assembly assembly)
    {
        builder.RegisterAssemblyTypes(assembly).AsClosedTypesOf(typeof(IRequestHandler<,>)).InstancePerLifetimeScope();
        return builder;
    }
}
