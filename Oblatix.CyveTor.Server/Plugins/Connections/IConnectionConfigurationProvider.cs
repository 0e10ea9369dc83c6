namespace Oblatix.CyveTor.Server.Plugins.Connections;

/// <summary>
/// A plug-in's card in the administrator's list of configurations; null hides it.
/// </summary>
public interface IConnectionConfigurationProvider
{
    Connection? GetConnectionConfiguration(ConnectionContext context);
}
