namespace Oblatix.CyveTor.Server.Resources;

/// <summary>
/// A combination of groups (a tag combination) as a legacy client sends it.
/// </summary>
public class GroupListResource
{
    public string Id { get; set; } = "";
    public string? Color { get; set; }
    public string[] GroupIds { get; set; } = [];
}
