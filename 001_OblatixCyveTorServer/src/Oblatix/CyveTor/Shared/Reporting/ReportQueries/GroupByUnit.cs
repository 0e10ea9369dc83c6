namespace Oblatix.CyveTor.Shared.Reporting.ReportQueries;

public enum GroupByUnit
{
    Team = 1
}
