using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Configuration;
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
}
