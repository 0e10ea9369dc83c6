/*
 * Runs each Jira update in turn under the CyveTor user mapped from its worklog author, creating,
 * deleting or updating the worklog through DataProvider. It streams one report per update as soon
 * as that update finishes. A failure is logged and reported but does not stop the loop; only
 * cancellation ends it early.
 */
using System.Runtime.CompilerServices;
using CyveTor.Server.Plugins.Jira.DataAccess;
using CyveTor.Server.Plugins.Jira.DataAccess.Models;
using Microsoft.Extensions.Logging;
using Oblatix.CyveTor.Shared.TimeProviders;

namespace CyveTor.Server.Plugins.Jira.Sync.Update;

/// <summary>
/// Applies the updates to Jira, each with its author's token and time zone; a failed update is
/// reported with its error and the rest go on.
/// </summary>
public abstract class JiraUpdater(DataProvider dataProvider, ILogger logger)
{
    /// <summary>
    /// Gives subclasses that override ApplyAsync the same provider.
    /// </summary>
    protected DataProvider DataProvider => dataProvider;

    public async IAsyncEnumerable<JiraUpdateReport> UpdateAsync(JiraUpdate[] updates, Dictionary<string, int> cyveTorUserIdsByAccountIds,
        Dictionary<int, JiraUserWithTimeZone> jiraUsersByUserId, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        foreach (var update in updates)
        {
            Exception? exception = null;
            try
            {
                // A delete has only Before and a create only After. An author missing from either
                // map throws here, and that is reported like any other failure.
                var userId = cyveTorUserIdsByAccountIds[(update.Before ?? update.After)!.Author!.JiraUserId];
                await ApplyAsync(update, userId, jiraUsersByUserId[userId].TimeZone, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                logger.LogWarning(e, "Jira sync: update of worklog {WorklogId} on {IssueKey} failed", update.Before?.Id, (update.Before ?? update.After)?.IssueKey);
                exception = e;
            }

            // The report holds the caught exception, or null when the update went through.
            yield return new JiraUpdateReport(update, exception!, Clock.DateTimeUtcNow());
        }
    }

    /// <summary>
    /// When Before and After are both set, this is an update of the After worklog.
    /// </summary>
    protected virtual async Task ApplyAsync(JiraUpdate update, int userId, TimeZoneInfo timeZone, CancellationToken cancellationToken)
    {
        if (update.Before is null)
            await dataProvider.CreateWorkLogAsync(update.After!, userId, timeZone, cancellationToken).ConfigureAwait(false);
        else if (update.After is null)
            await dataProvider.DeleteWorkLogAsync(update.Before.IssueKey, update.Before.Id, userId, cancellationToken).ConfigureAwait(false);
        else
            await dataProvider.UpdateWorkLogAsync(update.After, userId, timeZone, cancellationToken).ConfigureAwait(false);
    }
}
