/*
 * Settings for telemetry sampling; a percentage that is null or outside 0 to 100 means none is set
 * up.
 */
using Microsoft.ApplicationInsights.DataContracts;

namespace Oblatix.CyveTor.Server.AppInsights;

public class AppInsightsSamplingSettings
{
    public double? Percentage { get; set; }
    public string[]? ExcludedTypes { get; set; }

    public string[]? ExcludedCategories { get; set; }
    public SeverityLevel? ExcludedMinSeverityLevel { get; set; }
}
