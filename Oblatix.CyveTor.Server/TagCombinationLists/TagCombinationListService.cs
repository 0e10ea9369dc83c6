using Oblatix.CyveTor.Server.Plugins.TagCombinationsStore;
using Oblatix.CyveTor.Server.Plugins.TagCombinationsStore.Models;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Tags;

namespace Oblatix.CyveTor.Server.TagCombinationLists;

/// <summary>
/// The server's tag combination list: its source settings (global scope), and its text, one tag
/// combination a line ("tag1, tag2"); a line ending in "| user1, user2" is only for those users
/// (by user name), a line starting with "#" is a comment.
/// </summary>
public class TagCombinationListService(GlobalAppSettings appSettings, TagCombinationListDatabase database, TagCombinationListCache cache,
    IObserver<TagCombinationListSourceSettingsChanged> sourceSettingsChanged)
{
    private const string ListId = "tagCombinationList";

    public TagCombinationListSourceSettings GetSourceSettings()
        => appSettings.GetSnapshotForGlobalScope().GetTagCombinationListSource() is { } document
            ? new TagCombinationListSourceSettings(document.SourceType, document.SourceFilePath)
            : TagCombinationListSourceSettings.Default;

    /// <summary>
    /// Saves the source settings and tells the file watcher.
    /// </summary>
    public async Task SaveSourceSettingsAsync(TagCombinationListSourceSettings settings, CancellationToken cancellationToken)
    {
        using (var updater = await appSettings.GetUpdaterForGlobalScopeAsync(cancellationToken).ConfigureAwait(false))
        {
            updater.SetTagCombinationListSource(updater.GetTagCombinationListSource() is { } document
                ? TagCombinationListSourceSettingsDocument.Update(document, settings.SourceType, settings.SourceFilePath!)
                : TagCombinationListSourceSettingsDocument.CreateNew(settings.SourceType, settings.SourceFilePath));
            await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
        }
        sourceSettingsChanged.OnNext(new TagCombinationListSourceSettingsChanged(settings));
    }

    /// <summary>
    /// Saves the list's text; returns the lines that are no tag combination.
    /// </summary>
    public async Task<string[]> SaveTagCombinationListAsync(string text, CancellationToken cancellationToken)
    {
        var content = Parse(text);
        var tagCombinations = content.TagCombinations.Select(line => line.Split('|')).Select(a => new StoredTagCombination(
            a[0].GetAllSingleTagsInSingleCasingFromTagCombination(), null, a.Length > 1 ? a[1] : null)).ToArray();
        await database.SaveAsync(null, ListId, new StoredTagCombinations(tagCombinations, null, text.GetHashAsBase64String()), cancellationToken).ConfigureAwait(false);
        cache.Clear();
        return content.UnparsedTagCombinations;
    }

    /// <summary>
    /// The tag combinations ("tag1, tag2") of the list for everyone and for the user.
    /// </summary>
    public async Task<string[]> GetUserTagCombinationsAsync(int userId, string username, CancellationToken cancellationToken)
    {
        var list = await cache.GetAsync(() => database.GetAsync(null, ListId, CancellationToken.None)).ConfigureAwait(false);
        return (list?.TagCombinations ?? [])
            .Where(a => a.CustomData == null || a.CustomData.Split(',', StringSplitOptions.TrimEntries).Contains(username, StringComparer.OrdinalIgnoreCase))
            .Select(a => TagUtil.GetDisplayName(a.Tags)).ToArray();
    }

    /// <summary>
    /// The lines with tags, and the lines without any (the comments and empty lines left out).
    /// </summary>
    private static AllowedTagListContent Parse(string text)
    {
        var lines = text.Split('\n', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries).Where(a => !a.StartsWith('#')).ToArray();
        var parsed = lines.ToLookup(a => a.Split('|')[0].GetAllSingleTagsInSingleCasingFromTagCombination().Length > 0);
        return new AllowedTagListContent(parsed[true].ToArray(), parsed[false].ToArray());
    }
}
