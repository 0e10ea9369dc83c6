using System.Collections.Concurrent;
using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Shared.DocumentDb;

namespace Oblatix.CyveTor.Shared.AppSettings;

/// <summary>
/// The settings kept in the database once it is initialised: one document of the "Settings"
/// collection per scope, read into memory by <see cref="RefreshAsync"/>.
/// </summary>
public class DatabaseSettingsSource(DocumentDatabase documentDatabase) : ISettingsSource
{
    private const string Collection = "Settings";
    private ConcurrentDictionary<string, DynamicSettings> _settings = new();

    public DynamicSettings Get(SettingsScope scope) => _settings.GetValueOrDefault(GetId(scope), DynamicSettings.Empty);

    /// <summary>
    /// A scope left without settings, such as a removed user's, loses its document.
    /// </summary>
    public async Task SaveAsync(SettingsScope scope, DynamicSettings settings, CancellationToken cancellationToken)
    {
        if (!settings.GetRootKeys().Any())
            await documentDatabase.DeleteAsync(Collection, GetId(scope), cancellationToken).ConfigureAwait(false);
        else
            await documentDatabase.SaveAsync(Collection, GetId(scope), JObject.Parse(settings.Serialize()), cancellationToken).ConfigureAwait(false);
        _settings[GetId(scope)] = settings;
    }

    public async Task RefreshAsync(CancellationToken cancellationToken)
    {
        var settings = new ConcurrentDictionary<string, DynamicSettings>();
        await foreach (var document in documentDatabase.GetAsync<JObject>(Collection, DocumentQuery.All, cancellationToken).ConfigureAwait(false))
            settings[document.Metadata.Id] = new DynamicSettings(document.Content.ToString());
        _settings = settings;
    }

    private static string GetId(SettingsScope scope) => scope.Type + "/" + scope.Id;
}
