namespace CyveTor.Server.Plugins.Scoro.Reporting;

/// <summary>
/// The column headers and status texts of a sync report's items.
/// </summary>
public record SyncReportItemsTranslationsModel(string ScoroUserText, string CyveTorUserText, string ScoroTaskText, string TagDateText,
    string OldDurationText, string NewDurationText, string SyncUtcTimeText, string SyncStatusText, string SyncOkText, string SyncErrorText);
