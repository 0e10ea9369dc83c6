using Oblatix.CyveTor.Shared.Reporting;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Timelines;

/// <summary>
/// One tag: its uses, hours and last use (start of the latest activity); ColorOrIcon is the colour,
/// or the icon's hash when the tag has an icon.
/// </summary>
public record TagEditorTag(string Key, string? Name, string LastUsed, int Count, double Hours, string CommonId, string? Color,
    ReportGroupType Type, string ColorOrIcon);
