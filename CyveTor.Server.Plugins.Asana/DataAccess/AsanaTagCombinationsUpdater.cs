using CyveTor.Server.Plugins.Asana.Mapping;
using CyveTor.Server.Plugins.Asana.Settings;
using Oblatix.CyveTor.Plugins.TagCombinationsStore;
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Server.Plugins.TagCombinationsStore.Models;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;

namespace CyveTor.Server.Plugins.Asana.DataAccess;

/// <summary>
/// Offers the current tenant's Asana tasks as tag combinations, after the settings' starting tags.
/// </summary>
public class AsanaTagCombinationsUpdater(GlobalAppSettings appSettings, IPluginSecretProtector secretProtector, DataProvider dataProvider, ITagCombinationStore tagCombinationStore)
{
    /// <summary>
    /// Loads the tasks and saves them when they differ from those stored; without a connected
    /// administrator account nothing is loaded.
    /// </summary>
    public async Task UpdateAsanaTasksAsync(CancellationToken cancellationToken = default)
    {
        if (appSettings.GetSnapshot().GetAsanaAdminUser(secretProtector)?.RefreshToken is null)
        {
            return;
        }

        var tagCombinations = await GetTagCombinationsAsync(cancellationToken).ConfigureAwait(false);
        if (tagCombinations.ETag != await tagCombinationStore.GetETagAsync(cancellationToken).ConfigureAwait(false))
        {
            await tagCombinationStore.SaveAsync(tagCombinations, cancellationToken).ConfigureAwait(false);
        }
    }

    public async Task InitStoredTagCombinationForTenantAsync(CancellationToken cancellationToken)
        => await tagCombinationStore.SaveAsync(await GetTagCombinationsAsync(cancellationToken).ConfigureAwait(false), cancellationToken).ConfigureAwait(false);

    private async Task<StoredTagCombinations> GetTagCombinationsAsync(CancellationToken cancellationToken)
    {
        var startingTags = appSettings.GetSnapshot().GetAsanaSettings()?.StartingTags;
        var tagCombinations = await dataProvider.GetTasksAsync(cancellationToken)
            .Select(a => TagCombinationMapper.ToTagCombination(a.Project, a.Task))
            .ToArrayAsync(cancellationToken).ConfigureAwait(false);
        // The ETag is a hash of the combinations and starting tags, so either changing gives a new one.
        return new StoredTagCombinations(tagCombinations, startingTags, (tagCombinations, startingTags).ToJson().GetHashAsBase64String());
    }
}
