/*
 * Reads and writes the tag combination list's source settings as one document under the global
 * settings key "tagCombinationList.source", through the settings snapshot and updater.
 */
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.TagCombinationLists;

public static class TagCombinationListSettingsExtensions
{
    /// <summary>
    /// "tagCombinationList.source": the stored source settings; null before they are first saved.
    /// </summary>
    public static TagCombinationListSourceSettingsDocument? GetTagCombinationListSource(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<TagCombinationListSourceSettingsDocument>("tagCombinationList.source");

    /// <summary>
    /// Replaces the stored document under the key the getter reads; the caller still has to commit
    /// the updater for it to be saved.
    /// </summary>
    public static void SetTagCombinationListSource(this IGlobalAppSettingsUpdater updater, TagCombinationListSourceSettingsDocument document)
        => updater.Update("tagCombinationList.source", document);
}
