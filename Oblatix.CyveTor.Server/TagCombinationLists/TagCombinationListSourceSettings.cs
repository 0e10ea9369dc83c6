namespace Oblatix.CyveTor.Server.TagCombinationLists;

/// <summary>
/// Settings for the tag combinations list source.
/// </summary>
public record TagCombinationListSourceSettings(TagCombinationListSourceType SourceType, string? SourceFilePath)
{
    /// <summary>
    /// Returns tag combinations list source settings, set to load tag combinations from manually entered text.
    /// </summary>
    public static readonly TagCombinationListSourceSettings Manual = new(TagCombinationListSourceType.Manual, null);

    /// <summary>
    /// Default settings for the tag combinations list source.
    /// </summary>
    public static readonly TagCombinationListSourceSettings Default = Manual;

    /// <summary>
    /// Creates <see cref="TagCombinationListSourceType.File"/> source settings for the given file path.
    /// </summary>
    /// <param name="path">Path to the file with the tag combinations list.</param>
    /// <returns>The created source settings, with type <see cref="TagCombinationListSourceType.File"/>.</returns>
    public static TagCombinationListSourceSettings File(string path)
    {
        // The path is stored as given; a null path still yields File type, which the startup
        // service treats as no file.
        return new TagCombinationListSourceSettings(TagCombinationListSourceType.File, path);
    }
}
