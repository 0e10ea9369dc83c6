/*
 * Lists the installed plug-ins, with their state and whether each is loaded, to users allowed to
 * configure plug-ins.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager;

namespace Oblatix.CyveTor.Server.Plugins;

/// <summary>
/// The installed plug-ins, for those who may configure them.
/// </summary>
[Authorize]
[Route("ui-api/plugins")]
public class PluginsController(PluginManager pluginManager, IAuthorizationTokenAccessor authorizationTokenAccessor) : Controller
{
    public record PluginViewModel(string Id, string Name, PluginState State, bool Loaded);

    [HttpGet("")]
    public PluginViewModel[] GetInstalledPlugins()
    {
        // Rejects the request before the plug-in manager is queried when the token lacks plug-in
        // configuration rights.
        authorizationTokenAccessor.Token.AssertAuthorized(Operation.ConfigurePlugins);
        return pluginManager.GetInstalledPlugins()
            .Select(a => new PluginViewModel(a.Spec.Id, a.Spec.Name, a.State, pluginManager.IsLoaded(a.Spec.Id))).ToArray();
    }
}
