using Oblatix.CyveTor.Shared.AutoTags;
using Oblatix.CyveTor.Shared.DeviceInformation;

namespace Oblatix.CyveTor.Server.Resources;

/// <summary>
/// A legacy client's upload: the timeline of a schema on its device, and the entities it adds.
/// </summary>
public class TimelineDataResource
{
    public string SchemaName { get; set; } = "";
    public DeviceInfo Environment { get; set; } = null!;
    public string? DeviceDisplayName { get; set; }
    public FolderResource[] Folders { get; set; } = [];
    public GroupResource[] Groups { get; set; } = [];
    public GroupListResource[] GroupLists { get; set; } = [];
    public ActivityResource[] Activities { get; set; } = [];
    /// <summary>An auto-tag timeline's rule sets, which replace the stored ones.</summary>
    public AutoTagSettings? AutoTagSettings { get; set; }
}
