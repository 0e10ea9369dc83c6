using CyveTor.Server.Plugins.Jira.DataAccess;
using CyveTor.Server.Plugins.Jira.DataAccess.Models;
using CyveTor.Server.Plugins.Jira.Sync.SyncedTimeEntries;
using Microsoft.Extensions.Logging;
using Oblatix.CyveTor.Shared.Helpers;

namespace CyveTor.Server.Plugins.Jira.Sync.Update;

/// <summary>
/// On Jira Server a worklog is added with " [CyveTor]" after its comment, then recorded as synced,
/// then its comment is set back without the mark; a worklog still marked was not recorded yet.
/// Deleted worklogs are no longer recorded.
/// </summary>
public class JiraServerUpdater(DataProvider dataProvider, JiraSyncedTimeEntriesProvider syncedTimeEntriesProvider, ILogger<JiraServerUpdater> logger)
    : JiraUpdater(dataProvider, logger)
{
    private const string Mark = " [CyveTor]";

    protected override async Task ApplyAsync(JiraUpdate update, int userId, TimeZoneInfo timeZone, CancellationToken cancellationToken)
    {
        if (update.Before is null)
        {
            var worklog = await DataProvider.CreateWorkLogAsync(update.After!, userId, timeZone, cancellationToken).ConfigureAwait(false);
            await syncedTimeEntriesProvider.UpdateSyncedTimeEntriesAsync([new(worklog!.Started.ToDateOnly(), worklog.Id!.Value, userId)], null, cancellationToken).ConfigureAwait(false);
            await UpdateTimeEntryWithCyveTorTagAsync(worklog, userId, timeZone, cancellationToken).ConfigureAwait(false);
            return;
        }

        await base.ApplyAsync(update, userId, timeZone, cancellationToken).ConfigureAwait(false);
        if (update.After is null)
            await syncedTimeEntriesProvider.UpdateSyncedTimeEntriesAsync([], [update.Before.Id!.Value], cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Sets a recorded worklog's comment back to the notes, without the mark.
    /// </summary>
    public Task UpdateTimeEntryWithCyveTorTagAsync(Worklog worklog, int cyveTorUserId, TimeZoneInfo timeZone, CancellationToken cancellationToken)
        => DataProvider.UpdateWorkLogAsync(worklog with { Comment = worklog.Comment?.EndsWith(Mark) == true ? worklog.Comment[..^Mark.Length] : worklog.Comment },
            cyveTorUserId, timeZone, cancellationToken);
}
