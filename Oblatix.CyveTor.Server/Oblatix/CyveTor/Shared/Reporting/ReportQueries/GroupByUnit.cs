/*
 * The units a report can group its results by, numbered from one.
 */
namespace Oblatix.CyveTor.Shared.Reporting.ReportQueries;

public enum GroupByUnit
{
    Team = 1,
    User = 2,
    UserDevice = 3,
    All = 4,
}
