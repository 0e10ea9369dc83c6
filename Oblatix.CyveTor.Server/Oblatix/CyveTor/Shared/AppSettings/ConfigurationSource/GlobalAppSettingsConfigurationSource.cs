/*
 * Puts the global-scope settings into .NET configuration. Build makes a provider that flattens the
 * settings JSON into colon-separated keys. The provider subscribes to the settings when it is
 * constructed, so every notification reloads its data and fires its change token.
 */
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;

namespace Oblatix.CyveTor.Shared.AppSettings.ConfigurationSource;

/// <summary>
/// Exposes the global settings to IConfiguration ("web.host.portNumber" as "web:host:portNumber")
/// and reloads them after each commit.
/// </summary>
public class GlobalAppSettingsConfigurationSource(GlobalAppSettings appSettings) : IConfigurationSource
{
    public IConfigurationProvider Build(IConfigurationBuilder builder) => new Provider(appSettings);

    private sealed class Provider : ConfigurationProvider
    {
        private readonly GlobalAppSettings _appSettings;

        public Provider(GlobalAppSettings appSettings)
        {
            _appSettings = appSettings;
            // Load must come before OnReload, so that listeners woken by the reload read the new
            // data and not the old.
            _appSettings.Subscribe(_ =>
            {
                Load();
                OnReload();
            });
        }

        public override void Load()
        {
            var data = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);
            var root = JObject.Parse(_appSettings.GetSnapshotForGlobalScope().GetDynamicSettings().Serialize());
            // Only leaf values are kept, and each JSON path becomes a configuration key:
            // web.ports[0] turns into web.ports.0 and then web:ports:0. A JSON null is stored as a
            // null value, so the key is still present.
            foreach (var value in root.Descendants().OfType<JValue>())
                data[ConfigurationPath.Combine(value.Path.Replace('[', '.').Replace("]", "").Split('.'))] = value.Type == JTokenType.Null ? null : value.ToString();
            Data = data;
        }
    }
}
