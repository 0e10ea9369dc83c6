namespace Oblatix.CyveTor.Server.Resources;

/// <summary>
/// Time spent on a group or group list as a legacy client sends it.
/// </summary>
public class ActivityResource
{
    public string? DisplayName { get; set; }
    public string? TextData { get; set; }
    public string? GroupId { get; set; }
    public string? GroupListId { get; set; }
    public bool IsActive { get; set; } = true;
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
}
