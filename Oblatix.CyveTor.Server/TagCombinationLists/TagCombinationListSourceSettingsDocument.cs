using Oblatix.CyveTor.Shared;

namespace Oblatix.CyveTor.Server.TagCombinationLists;

/// <summary>
/// Stored settings of the tag combination list source.
/// </summary>
/// <param name="SourceType">Tag combination list source file type.</param>
/// <param name="SourceFilePath">Path to the file with the tag combinations list.</param>
/// <param name="Timestamp">Time stamp of the document update.</param>
/// <param name="UpdatedUtcTime">Time of the last document update in UTC time.</param>
public record TagCombinationListSourceSettingsDocument(
    TagCombinationListSourceType SourceType, string? SourceFilePath,
    RandomSequence? Timestamp, DateTime UpdatedUtcTime)
{
    public TagCombinationListSourceType SourceType { get; init; } = SourceType;

    public string? SourceFilePath { get; init; } = SourceFilePath;

    public RandomSequence? Timestamp { get; init; } = Timestamp;

    public DateTime UpdatedUtcTime { get; init; } = UpdatedUtcTime;

    /// <summary>
    /// Keeps the given timestamp and update time as they are, unlike CreateNew and Update, which
    /// stamp the current UTC time.
    /// </summary>
    public static TagCombinationListSourceSettingsDocument Create(
        TagCombinationListSourceType sourceType, string? sourceFilePath,
        RandomSequence? timestamp, DateTime updatedUtcTime)
    {
        return new TagCombinationListSourceSettingsDocument(sourceType, sourceFilePath, timestamp, updatedUtcTime);
    }

    public static TagCombinationListSourceSettingsDocument CreateNew(
        TagCombinationListSourceType sourceType, string? sourceFilePath)
    {
        // No timestamp yet; UpdatedUtcTime is set to now.
        return new TagCombinationListSourceSettingsDocument(sourceType, sourceFilePath, null, DateTime.UtcNow);
    }

    public static TagCombinationListSourceSettingsDocument Update(
        TagCombinationListSourceSettingsDocument document, TagCombinationListSourceType sourceType,
        string sourceFilePath)
    {
        // Carries over the existing document's Timestamp and refreshes UpdatedUtcTime to now; the
        // old type and path are replaced.
        return Create(sourceType, sourceFilePath, document.Timestamp, DateTime.UtcNow);
    }
}
