/*
 * Reads the file named by the tag combination list's source settings and saves its whole text as
 * the list. It does nothing unless the source is a file with a path, and it only warns when the
 * file is missing or has lines without tags.
 */
namespace Oblatix.CyveTor.Server.TagCombinationLists;

/// <summary>
/// Loads the tag combination list from its source file.
/// </summary>
public class TagCombinationListFileUpdater(TagCombinationListService tagCombinationListService, ILogger<TagCombinationListFileUpdater> logger)
{
    public async Task UpdateAsync(CancellationToken cancellationToken)
    {
        var settings = tagCombinationListService.GetSourceSettings();
        // The property pattern also fails on null settings or a null path, so manual sources are
        // never read.
        if (settings is not { SourceType: TagCombinationListSourceType.File, SourceFilePath: { } path })
            return;
        // A missing file leaves the saved list as it was.
        if (!File.Exists(path))
        {
            logger.LogWarning("Tag combination list file {Path} not found", path);
            return;
        }

        var unparsed = await tagCombinationListService.SaveTagCombinationListAsync(await File.ReadAllTextAsync(path, cancellationToken).ConfigureAwait(false),
            cancellationToken).ConfigureAwait(false);
        // The save returns the lines it could not read as tags; two such lines a and b are logged
        // as "a / b".
        if (unparsed.Length > 0)
            logger.LogWarning("Tag combination list file {Path}: lines without tags: {Lines}", path, string.Join(" / ", unparsed));
    }
}
