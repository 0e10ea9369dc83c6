namespace CyveTor.Server.Plugins.Jira.Reporting.Database;

/// <summary>
/// One sync run with an item per worklog change and per tagged time without an issue.
/// </summary>
public record JiraSyncReport(int Id, DateTime SentUtcTime, DateTime SyncStartUtcTime, DateTime SyncEndUtcTime, JiraSyncReportItem[] SyncReportItems);
