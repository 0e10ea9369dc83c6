using Oblatix.CyveTor.Shared.Reporting;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Timelines;

/// <summary>
/// A tag combination's key and name without labels, whether it is billable, its colour ("#rrggbb")
/// and its colour or icon hash.
/// </summary>
public record TagEditorTagCombinationsTag(string Key, string Name, bool IsBillable, string Color, ReportGroupType Type, string ColorOrIcon);
