/*
 * A test plugin registers, through Autofac, one connection provider that always reports a single
 * fixed connection named "Test" and a matching configuration entry. It also provides an authorized
 * controller that returns a URL built by ConnectionUrls and stores posted tag lists through the
 * tag combination store.
 */
using Autofac;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Oblatix.CyveTor.Plugins.TagCombinationsStore;
using Oblatix.CyveTor.Server.Plugins.Connections;
using Oblatix.CyveTor.Server.Plugins.TagCombinationsStore.Models;

namespace CyveTor.Server.Plugins.TestPlugin;

public class TestPluginModule : Module
{
    protected override void Load(ContainerBuilder builder)
        => builder.RegisterType<TestConnectionProvider>().As<IConnectionProvider>().As<IConnectionConfigurationProvider>().SingleInstance();
}

public class TestConnectionProvider(ConnectionUrls connectionUrls) : IConnectionProvider, IConnectionConfigurationProvider
{
    public Connection[] GetConnections(ConnectionContext context)
        => [new("Test", "Connected", "Test", [new ConnectionAction("Disconnect", connectionUrls.ApiAction("disconnect"), ConnectionActionType.Lightbox)], "test")];

    /// <summary>
    /// No connection types and no help connection are offered.
    /// </summary>
    public ConnectionType[] GetConnectionTypes(ConnectionContext context) => [];

    public OnboardingConnection? GetHelpConnection(ConnectionContext context) => null;

    public Connection GetConnectionConfiguration(ConnectionContext context)
        => new("Test", "Configured", "Test", [new ConnectionAction("Settings", connectionUrls.ConnectionsConfigurationForm("settings"), ConnectionActionType.Sublightbox)], "test");
}

[Authorize]
[Route("ui-api/plugins/testplugin")]
public class TestPluginController(ConnectionUrls connectionUrls, ITagCombinationStore tagCombinationStore) : Controller
{
    [HttpGet("url")]
    public string GetUrl() => connectionUrls.ApiAction("url");

    [HttpPost("tags")]
    public Task SaveTags([FromBody] string[][] tags)
        => tagCombinationStore.SaveAsync(new StoredTagCombinations(tags.Select(a => new StoredTagCombination(a, null, null)).ToArray(), ["Test"], tags.Length.ToString()));
}
