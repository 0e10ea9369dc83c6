/*
 * Adds static-file middleware that serves plugin files through the container's PluginFileProvider,
 * including files whose extension has no known content type.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace Oblatix.CyveTor.Server.Plugins;

public static class PluginsConfigurationExtensions
{
    public static IApplicationBuilder UsePluginStaticFiles(this IApplicationBuilder app)
    {
        return app.UseStaticFiles(new StaticFileOptions
        {
            ServeUnknownFileTypes = true,
            FileProvider = app.ApplicationServices.GetService<PluginFileProvider>()
        });
    }
}
