/*
 * Holds the connection and configuration providers that plug-ins register, for readers across
 * requests. Each add builds new arrays from the old contents plus the new providers and then
 * replaces them. A reader therefore always sees a complete array, never one being filled.
 */
namespace Oblatix.CyveTor.Server.Plugins.Connections;

/// <summary>
/// The loaded plug-ins' connection providers and configuration providers.
/// </summary>
public class ConnectionRegistry
{
    private readonly object _lock = new();
    private IConnectionProvider[] _connectionProviders = [];
    private IConnectionConfigurationProvider[] _configurationProviders = [];

    public IReadOnlyList<IConnectionProvider> ConnectionProviders => _connectionProviders;

    public IReadOnlyList<IConnectionConfigurationProvider> ConfigurationProviders => _configurationProviders;

    public void Add(IEnumerable<IConnectionProvider> connectionProviders, IEnumerable<IConnectionConfigurationProvider> configurationProviders)
    {
        lock (_lock)
        {
            // The lock serialises adders, so two concurrent adds cannot both read the old array
            // and lose one add. Readers take no lock and see either the old array or the new one.
            _connectionProviders = [.. _connectionProviders, .. connectionProviders];
            _configurationProviders = [.. _configurationProviders, .. configurationProviders];
        }
    }
}
