/*
 * Describes one timeline for the client: owner name, key, schema, display name, last UTC update,
 * current change id, version, device, and whether delete and merge are offered.
 */
using System;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.MyTimelines;

public class TimelineViewModel
{
    public string? Username { get; set; }
    public string? TimelineKey { get; set; }
    public string? SchemaName { get; set; }
    public string? DisplayName { get; set; }
    public DateTime UpdatedUtcTime { get; set; }
    public int CurrentChangeId { get; set; }
    public string? Version { get; set; }
    public string? DeviceDisplayName { get; set; }
    public bool CanDelete { get; set; }
    public bool CanMerge { get; set; }
}
