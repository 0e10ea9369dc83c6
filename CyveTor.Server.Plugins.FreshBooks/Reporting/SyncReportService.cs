/*
 * Builds, stores, prunes and presents reports of FreshBooks time-entry sync runs.
 * WriteSyncReportAndSaveAsync is the write path: it stops early when a run has nothing to report,
 * deletes reports past the day limit, turns update results and missing-task summaries into report
 * items by resolving users and project/service names, logs each item, and saves one report for the
 * sync window. The two public read methods load stored reports and pair them with translated
 * column headers. One summarises every report with counts and durations, and the other expands a
 * single report into display rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Server.Plugins.Connections.SyncReports;
using Microsoft.Extensions.Logging;
using CyveTor.Server.Plugins.FreshBooks.DataAccess.Models;
using CyveTor.Server.Plugins.FreshBooks.Reporting.Database;
using CyveTor.Server.Plugins.FreshBooks.Sync.Update;
using Oblatix.CyveTor.Server.TranslationServices;
using CyveTor.Server.Plugins.FreshBooks.Sync.TagDaySummaries;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.TimeProviders;
using Oblatix.CyveTor.Shared.Users;
using Oblatix.CyveTor.Shared.Time;
namespace CyveTor.Server.Plugins.FreshBooks.Reporting
{
    public class SyncReportService
    {
        private readonly ILogger<SyncReportService> _logger;
        private readonly FreshBooksSyncReportDatabase _syncReportDatabase;
        private readonly IUserDatabase _userDatabase;
        private readonly TranslationCache _translationCache;
        /// <summary>
        /// Age in days after which stored reports are pruned on the next write. A report sent 32
        /// days ago is removed, and one sent 30 days ago is kept.
        /// </summary>
        private const int DayLimit = 31;
        public SyncReportService(ILogger<SyncReportService> logger, FreshBooksSyncReportDatabase syncReportDatabase, IUserDatabase userDatabase, TranslationCache translationCache)
        {
            _logger = logger;
            _syncReportDatabase = syncReportDatabase;
            _userDatabase = userDatabase;
            _translationCache = translationCache;
        }
        public async Task WriteSyncReportAndSaveAsync(FreshBooksUpdateReport[] syncReports, TagDaySummary[] missing, Dictionary<ProjectServiceIdsKey, ProjectAndService> freshBooksServicesWithProjectByIds, Dictionary<int, FreshBooksReportUser> freshBooksUsersByServerUserId, DateTime syncStartUtcTime, DateTime syncEndUtcTime, CancellationToken cancellationToken = default)
        {
            // When both inputs are null or empty, nothing is pruned or saved, so old reports stay
            // until a run has something to report.
            if (syncReports.IsNullOrEmpty() && missing.IsNullOrEmpty())
            {
                return;
            }
            await DeleteOldSyncReports(cancellationToken).ConfigureAwait(false);
            var reportItems = await CreateSyncReportItems(syncReports, missing, freshBooksServicesWithProjectByIds, freshBooksUsersByServerUserId, cancellationToken).ConfigureAwait(false);
            WriteToLogger(reportItems);
            var report = FreshBooksSyncReport.CreateNew(reportItems, syncStartUtcTime, syncEndUtcTime);
            await _syncReportDatabase.SaveAsync(report, cancellationToken).ConfigureAwait(false);
        }
        private async Task DeleteOldSyncReports(CancellationToken cancellationToken = default)
        {
            // The cutoff is relative to the Clock's current UTC time. The comparison is strictly
            // less-than, so a report exactly at the cutoff survives.
            DateTime utcReportDayLimit = Clock.DateTimeUtcNow().AddDays(-DayLimit);
            var oldReports = (await _syncReportDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false)).Where(r => r.SentUtcTime < utcReportDayLimit).ToArray();
            foreach (var report in oldReports)
            {
                // Each delete gets CancellationToken.None, so once the old reports are fetched,
                // cancellation does not stop pruning halfway.
                await _syncReportDatabase.DeleteAsync(report.Id, CancellationToken.None).ConfigureAwait(false);
            }
        }
        /// <summary>
        /// Update results come first in the returned array, then missing-task entries, each in
        /// input order. User and project/service lookups use indexers, so an unmatched id or key
        /// throws KeyNotFoundException and no items are returned.
        /// </summary>
        private async Task<FreshBooksSyncReportItem[]> CreateSyncReportItems(FreshBooksUpdateReport[] syncReports, TagDaySummary[] missing, Dictionary<ProjectServiceIdsKey, ProjectAndService> freshBooksTasks, Dictionary<int, FreshBooksReportUser> freshBooksUsersByServerUserId, CancellationToken cancellationToken = default)
        {
            var reportItems = new List<FreshBooksSyncReportItem>();
            var cyveTorUsers = await _userDatabase.GetUsersAsync(cancellationToken,  freshBooksUsersByServerUserId.Keys.ToArray());
            // ToDictionary throws if the user database returns the same UserId twice.
            var cyveTorUsersWithNameById = cyveTorUsers.ToDictionary(x => x.UserId, u => new CyveTorUser(u.UserId, u.Username));
            // Re-keys users by FreshBooks user id so time entries can be matched to both users.
            // ToDictionary throws on a repeated FreshBooks user id, and the indexer throws if a
            // server user id has no matching CyveTor user.
            var serverUsersByFreshBooksUserId = freshBooksUsersByServerUserId.ToDictionary(x => x.Value.UserId, x => (FreshBooksUser: x.Value, CyveTorUser: cyveTorUsersWithNameById[x.Key]));
            if (!syncReports.IsNullOrEmpty())
            {
                reportItems.AddRange(syncReports.Select(x =>
                {
                    // Before is preferred, so the entry as it stood before the update supplies
                    // user, project, service and date. After is used only when Before is null. If
                    // both are null, the next member access throws.
                    var timeEntry = x.Update.Before ?? x.Update.After;
                    var (freshBooksUser, cyveTorUser) = serverUsersByFreshBooksUserId[timeEntry.IdentityId];
                    var (project, service) = freshBooksTasks[new ProjectServiceIdsKey(timeEntry.ProjectId, timeEntry.ServiceId)];
                    var tag = TagText(project.Title, service, timeEntry.Billable);
                    // Durations go from seconds to TimeSpanMinutes, and a missing side stays null.
                    // For example, Before at 5400 s with After null gives an old duration of 90
                    // minutes and no new duration. The exception is stored as its full ToString
                    // text.
                    return new FreshBooksSyncReportItem(freshBooksUser, cyveTorUser, tag, timeEntry.ProjectId, timeEntry.ServiceId, timeEntry.StartedAt.ToDateOnly(), x.Update.Before != null ? (TimeSpanMinutes) TimeSpan.FromSeconds(x.Update.Before.DurationInSeconds) : null, x.Update.After != null ? (TimeSpanMinutes) TimeSpan.FromSeconds(x.Update.After.DurationInSeconds) : null, x.Exception?.ToString(), x.SyncUtcTime);
                })
                );
            }
            if (!missing.IsNullOrEmpty())
            {
                // Each missing summary becomes an error item. A null project id is stored as 0,
                // the summary's duration becomes the old duration, and the new duration is null.
                // The exception is created but never thrown, so its text has no stack trace. Sync
                // time is the current clock time.
                reportItems.AddRange(missing.Select(m => new FreshBooksSyncReportItem(
                        serverUsersByFreshBooksUserId[m.FreshBooksUserId].FreshBooksUser,
                        serverUsersByFreshBooksUserId[m.FreshBooksUserId].CyveTorUser,
                        m.Tag,
                        m.ProjectId ?? 0,
                        m.ServiceId,
                        m.Date,
                        m.Duration,
                        null,
                        new Exception("Task not found in FreshBooks").ToString(),
                        Clock.DateTimeUtcNow()
                    )
                    )
                );
            }
            return reportItems.ToArray();
        }
        public async Task<SyncReportItemsModel> GetSyncReportItemsAsync(int id, CancellationToken cancellationToken = default)
        {
        var report = await _syncReportDatabase.GetAsync(id, cancellationToken).ConfigureAwait(false);
        // An unknown id yields null headers and an empty item list instead of an exception.
        if (report == null)
        {
            return new SyncReportItemsModel(null, Array.Empty<SyncReportItemModel>());
        }
        var translation = await _translationCache.GetTranslationAsync(false, cancellationToken).ConfigureAwait(false);
        // The ok and error labels travel with the column headers, so the caller can render each
        // row's status from the stored exception text.
        var headers = new SyncReportItemsTranslationsModel(
            freshBooksUser: translation.Mapper["freshBooks.freshBooksUser"],
            cyveTorUser: translation.Mapper["freshBooks.cyveTorUser"],
            freshBooksTask: translation.Mapper["freshBooks.freshBooksTask"],
            tagDate: translation.Mapper["freshBooks.tagDate"],
            oldDuration: translation.Mapper["freshBooks.oldDuration"],
            newDuration: translation.Mapper["freshBooks.newDuration"],
            syncUtcTime: translation.Mapper["freshBooks.syncUtcTime"],
            syncError: translation.Mapper["freshBooks.syncStatus"],
            syncErrorOk: translation.Mapper["freshBooks.syncOk"],
            syncErrorExceptionMessage: translation.Mapper["freshBooks.syncError"]
        );
        // Display strings append ids. Project 12 with service 7 becomes "Title[#12;7]", and
        // without a service it becomes "Title[#12]". The FreshBooks user shows as its email
        // followed by " [#id]".
        var items = report.SyncReportItems.Select(x => new SyncReportItemModel(
            freshBooksUser: $"{x.FreshBooksUser.Email} [#{x.FreshBooksUser.UserId}]",
            cyveTorUser: x.CyveTorUser.Username,
            tag: x.Tag + (x.ServiceId.HasValue ? $"[#{x.ProjectId};{x.ServiceId}]" : $"[#{x.ProjectId}]"),
            tagDate: x.Date,
            oldDuration: x.OldDuration,
            newDuration: x.NewDuration,
            syncErrorMessage: x.Exception,
            syncUtcTime: x.SyncUtcTime
        )).ToArray();
        return new SyncReportItemsModel(headers, items);
    }

    /// <summary>
    /// Gets synchronization reports.
    /// </summary>
    /// <returns>Array of synchronization reports.</returns>
    public async Task<SyncReportsModel> GetSyncReportsAsync(CancellationToken cancellationToken = default)
    {
        var reports = await GetAllSyncReportsAsync(cancellationToken).ConfigureAwait(false);
        // A null here means no stored reports exist. That case returns null headers and an empty
        // list, the same shape as the unknown-id case above.
        if (reports == null)
        {
            return new SyncReportsModel(null, Array.Empty<SyncReportModel>());
        }

        var translation = await _translationCache.GetTranslationAsync(false, cancellationToken).ConfigureAwait(false);
        var headers = new SynReportsTranslationsModel(
            translation.Mapper["freshBooks.syncStartTimeUtc"],
            translation.Mapper["freshBooks.syncEndTimeUtc"],
            translation.Mapper["freshBooks.syncDurationInSeconds"],
            translation.Mapper["freshBooks.syncNumberOfTags"],
            translation.Mapper["freshBooks.noOfErrors"]
        );
        // The long cast truncates the duration to whole seconds, so 90.8 s becomes 90. The error
        // count is the number of items with non-null Exception text, which includes every
        // missing-task item.
        var items = reports.Select(x => new SyncReportModel(
            x.Id,
            x.SyncStartUtcTime,
            x.SyncEndUtcTime,
            TimeSpanSeconds.FromSeconds((long)(x.SyncEndUtcTime - x.SyncStartUtcTime).TotalSeconds),
            x.SyncReportItems.Length,
            x.SyncReportItems.Count(i => i.Exception != null)
        )).ToArray();
        return new SyncReportsModel(headers, items);
    }

    /// <summary>
    /// Turns an empty result into null, so GetSyncReportsAsync checks only one case.
    /// </summary>
    private async Task<FreshBooksSyncReport[]> GetAllSyncReportsAsync(CancellationToken cancellationToken = default)
    {
        var result = await _syncReportDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
        if (result.IsNullOrEmpty())
        {
            return null;
        }
        return result;
    }

    /// <summary>
    /// Writes each item at debug level with an "OK" or "Error" prefix, chosen by whether Exception
    /// is null. Only the CyveTor user id is logged, not the FreshBooks user.
    /// </summary>
    private void WriteToLogger(FreshBooksSyncReportItem[] reportItems)
    {
        foreach (var report in reportItems)
        {
            var cyveTorUserId = report.CyveTorUser.UserId;
            if (report.Exception == null)
            {
                _logger.LogDebug("OK " +
                        $"Sync time: {report.SyncUtcTime}, " +
                        $"User: CyveTorUsers: {cyveTorUserId};" + "Tag: " + report.Tag + ", " + $"ProjectId: {report.ProjectId}, " +
                        $"ServiceId: {report.ServiceId}, " +
                        $"Date: {report.Date}, " +
                    $"Old Duration: {report.OldDuration}," +
                    $"New Duration: {report.NewDuration},");
            }
            else
            {
                _logger.LogDebug("Error " +
                        $"Sync time: {report.SyncUtcTime}, " +
                        $"User: CyveTorUsers: {cyveTorUserId};" + "Tag: " + report.Tag + ", " + $"ProjectId: {report.ProjectId}, " +
                        $"ServiceId: {report.ServiceId}, " +
                        $"Date: {report.Date}, " +
                    $"Old Duration: {report.OldDuration}," +
                    $"New Duration: {report.NewDuration}," +
                    $"Exception: {report.Exception}");
            }
        }
    }
    /// <summary>
    /// For a project "Website" with service "Design" that is billable, this gives "Website - Design
    /// [Billable]". A null service drops the dash part, and a non-billable entry drops the suffix.
    /// </summary>
    private static string TagText(string projectTitle, FreshBooksService service, bool billable)
    {
        return projectTitle + (service != null ? " - " + service.Name : "") + (billable ? " [Billable]" : "");
    }
}
}
