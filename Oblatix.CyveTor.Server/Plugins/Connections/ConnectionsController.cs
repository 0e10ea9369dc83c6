/*
 * Serves the plug-in connection cards to the web interface. Any signed-in user gets their own
 * connections, connection types and help cards. Users allowed to configure plug-ins also get each
 * configuration provider's card. Both endpoints build one context from the current settings
 * snapshot and the cached translation's mapper, then pass it to every registered provider.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.TranslationServices;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Plugins.Connections;

/// <summary>
/// The loaded plug-ins' cards: the signed-in user's connections, and the administrator's list of
/// plug-in configurations.
/// </summary>
[Authorize]
[Route("ui-api/connections")]
public class ConnectionsController(ConnectionRegistry connectionRegistry, GlobalAppSettings appSettings, TranslationCache translationCache,
    IAuthorizationTokenAccessor authorizationTokenAccessor) : Controller
{
    public record MyConnectionsViewModel(Connection[] Connections, ConnectionType[] ConnectionTypes, OnboardingConnection[] HelpConnections);

    [HttpGet("")]
    public async Task<MyConnectionsViewModel> GetMyConnections(CancellationToken cancellationToken)
    {
        // Builds the context once, so every provider sees the same settings snapshot and
        // translation mapper.
        var context = await CreateContextAsync(cancellationToken);
        var providers = connectionRegistry.ConnectionProviders;
        // Connections and types are flattened across all providers. A provider with no help
        // connection yields null, and OfType drops those nulls, so the help array can be shorter
        // than the provider list.
        return new MyConnectionsViewModel(providers.SelectMany(a => a.GetConnections(context)).ToArray(),
            providers.SelectMany(a => a.GetConnectionTypes(context)).ToArray(),
            providers.Select(a => a.GetHelpConnection(context)).OfType<OnboardingConnection>().ToArray());
    }

    [HttpGet("configuration")]
    public async Task<Connection[]> GetConnectionsConfiguration(CancellationToken cancellationToken)
    {
        // Throws before any context is built or any provider is called when the token lacks
        // plug-in configuration rights. As in the help list, providers returning null are dropped.
        authorizationTokenAccessor.Token.AssertAuthorized(Operation.ConfigurePlugins);
        var context = await CreateContextAsync(cancellationToken);
        return connectionRegistry.ConfigurationProviders.Select(a => a.GetConnectionConfiguration(context)).OfType<Connection>().ToArray();
    }

    private async Task<ConnectionContext> CreateContextAsync(CancellationToken cancellationToken)
        => new(appSettings.GetSnapshot(), (await translationCache.GetTranslationAsync(cancellationToken: cancellationToken)).Mapper);
}
