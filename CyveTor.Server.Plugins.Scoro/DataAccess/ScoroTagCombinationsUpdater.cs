using CyveTor.Server.Plugins.Scoro.DataAccess.Models;
using CyveTor.Server.Plugins.Scoro.Settings;
using Oblatix.CyveTor.Plugins.TagCombinationsStore;
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Server.Plugins.TagCombinationsStore.Models;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Json;

namespace CyveTor.Server.Plugins.Scoro.DataAccess;

/// <summary>
/// Offers Scoro's tasks as tags: one combination per task, its name as the tag, its project's name
/// as the notes and its ids as the custom data, after the settings' starting tags. The store is
/// written only when the combinations changed.
/// </summary>
public class ScoroTagCombinationsUpdater(DataProvider dataProvider, ITagCombinationStore tagCombinationStore, GlobalAppSettings appSettings, IPluginSecretProtector secretProtector)
{
    private readonly SingleInstanceTask _update = new();

    public Task UpdateScoroTasksAsync(CancellationToken cancellationToken)
        => _update.ExecuteIfNotRunningAsync(() => DoUpdateAsync(cancellationToken), false);

    private async Task DoUpdateAsync(CancellationToken cancellationToken)
    {
        var snapshot = appSettings.GetSnapshot(SettingsScopes.Global);
        if (snapshot.GetScoroConfiguration(secretProtector) is null)
            return;

        var projects = (await dataProvider.GetAllProjectsAsync(cancellationToken).ConfigureAwait(false)).ToDictionary(a => a.ProjectId, a => a.ProjectName);
        var combinations = (await dataProvider.GetTasksAsync(cancellationToken).ConfigureAwait(false))
            .DistinctBy(a => a.EventId)
            .Select(a => new StoredTagCombination([a.EventName], projects.GetValueOrDefault(a.ProjectId),
                new ScoroTagCombinationCustomData(a.EventId, a.ProjectId).ToDotNetJson(JsonOptions.Default)))
            .ToArray();
        var startingTags = snapshot.GetScoroSettings()?.StartingTags ?? ScoroSettings.DefaultStartingTags;
        var eTag = new { combinations, startingTags }.ToDotNetJson().GetHashAsBase64String();
        if (eTag != await tagCombinationStore.GetETagAsync(cancellationToken).ConfigureAwait(false))
            await tagCombinationStore.SaveAsync(new StoredTagCombinations(combinations, startingTags, eTag), cancellationToken).ConfigureAwait(false);
    }
}
