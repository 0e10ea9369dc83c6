namespace Oblatix.CyveTor.Server.Resources;

/// <summary>
/// A group (an application, a document, a tag...) as a legacy client sends it; its text data is
/// XML of further values.
/// </summary>
public class GroupResource
{
    public string Id { get; set; } = "";
    public string? DisplayName { get; set; }
    public string? DisplayKey { get; set; }
    public string? TextData { get; set; }
    public string? Color { get; set; }
    public bool SkipColor { get; set; }
    public string? Icon16 { get; set; }
    public string? Icon32 { get; set; }
    public string? FolderId { get; set; }
}
