/*
 * Carries the translated column headers and status texts for a sync report's item table. Each
 * value is set once from the constructor and is read-only afterwards.
 */
namespace CyveTor.Server.Plugins.FreshBooks.Reporting;

/// <summary>
/// The column headers and status texts of a sync report's items.
/// </summary>
public class SyncReportItemsTranslationsModel(string freshBooksUser, string cyveTorUser, string freshBooksTask, string tagDate, string oldDuration,
    string newDuration, string syncUtcTime, string syncError, string syncErrorOk, string syncErrorExceptionMessage)
{
    public string FreshBooksUserText { get; } = freshBooksUser;
    public string CyveTorUserText { get; } = cyveTorUser;
    public string FreshBooksTaskText { get; } = freshBooksTask;
    public string TagDateText { get; } = tagDate;
    public string OldDurationText { get; } = oldDuration;
    public string NewDurationText { get; } = newDuration;
    public string SyncUtcTimeText { get; } = syncUtcTime;
    public string SyncErrorText { get; } = syncError;
    public string SyncErrorOkText { get; } = syncErrorOk;
    public string SyncErrorExceptionMessageText { get; } = syncErrorExceptionMessage;
}
