/*
 * Copies a shared report's five fields into a flat, settable object without transforming them. The
 * tag combinations array is assigned by reference, not copied.
 */
using Oblatix.CyveTor.Server.SharedReports;

namespace Oblatix.CyveTor.Server.UserDataMoving.Target;

public class SharedReportResource
{
    public int Id { get; set; }

    public string? Hash { get; set; }

    public string? Name { get; set; }

    public string[]? TagCombinations { get; set; }

    public int BillableFilterType { get; set; }

    public static SharedReportResource Create(SharedReport sharedReport)
    {
        return new SharedReportResource { Id = sharedReport.Id, Hash = sharedReport.Hash, Name = sharedReport.Name, TagCombinations = sharedReport.TagCombinations, BillableFilterType = sharedReport.BillableFilterType };
    }
}
