/*
 * Streams report activities that match a query, with cancellation.
 */
namespace Oblatix.CyveTor.Shared.Reporting.ActivityReport.ActivityReader;

public interface IActivityReader
{
    IAsyncEnumerable<ActivityReportActivity> GetAsync(GetActivitiesQuery query, CancellationToken cancellationToken);
}
