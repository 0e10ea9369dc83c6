namespace Oblatix.CyveTor.Server.TagCombinationLists;

/// <summary>
/// Where the tag combination list comes from: text entered by hand, or a file on the server.
/// </summary>
public enum TagCombinationListSourceType
{
    Manual,
    File
}
