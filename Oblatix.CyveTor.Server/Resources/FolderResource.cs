namespace Oblatix.CyveTor.Server.Resources;

/// <summary>
/// A folder of groups as a legacy client sends it, by the id its groups refer to it by.
/// </summary>
public class FolderResource
{
    public string Id { get; set; } = "";
    public string? DisplayName { get; set; }
    public string? Color { get; set; }
    public string? DisplayKey { get; set; }
}
