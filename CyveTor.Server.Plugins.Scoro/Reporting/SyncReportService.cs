/*
 * Builds, stores, prunes and presents reports on syncs of time entries to Scoro.
 * WriteSyncReportAndSave is the write path. It first deletes reports sent more than 31 days ago.
 * It then turns the update results, and the day summaries that have no matching Scoro task, into
 * report items, logs each item at debug level and saves them as one new report.
 * GetSyncReportsAsync and GetSyncReportItemsAsync are the read path: they turn stored reports into
 * view models and take their labels from the translation cache. Clock supplies the current UTC
 * time both for pruning and for the items that have no task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Server.Plugins.Connections.SyncReports;
using Oblatix.CyveTor.Server.TranslationServices;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.TimeProviders;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Users;
using CyveTor.Server.Plugins.Scoro.DataAccess.Models;
using CyveTor.Server.Plugins.Scoro.Reporting.Database;
using CyveTor.Server.Plugins.Scoro.Sync.Update;
using Microsoft.Extensions.Logging;
using CyveTor.Server.Plugins.Scoro.Sync.TagDaySummaries;

namespace CyveTor.Server.Plugins.Scoro.Reporting;

public class SyncReportService
{
    private readonly ILogger<SyncReportService> _logger;
    private readonly ScoroSyncReportDatabase _syncReportDatabase;
    private readonly IUserDatabase _userDatabase;
    private readonly TranslationCache _translationCache;

    /// <summary>
    /// Age in days after which a stored report is deleted, measured against its SentUtcTime.
    /// </summary>
    private const int DayLimit = 31;
        
    public SyncReportService(
        ILogger<SyncReportService> logger,
        ScoroSyncReportDatabase syncReportDatabase,
        IUserDatabase userDatabase,
        TranslationCache translationCache)
    {
        _logger = logger;
        _syncReportDatabase = syncReportDatabase;
        _userDatabase = userDatabase;
        _translationCache = translationCache;
    }

    public async Task WriteSyncReportAndSave(
        ScoroUpdateReport[] syncReports,
        TagDaySummary[] missing,
        ScoroTask[] scoroTasks,
        Dictionary<int, ScoroReportUser> scoroUsersByServerUserId,
        DateTime syncStartUtcTime,
        DateTime syncEndUtcTime,
        CancellationToken cancellationToken = default)
    {
        // With nothing to record, no report is written and old reports are not pruned, so pruning
        // happens only on runs that produce items.
        if (syncReports.IsNullOrEmpty() && missing.IsNullOrEmpty())
        {
            return;
        }

        // Pruning runs before the new report is saved, so the report being written can never be
        // deleted here.
        await DeleteOldSyncReports(cancellationToken).ConfigureAwait(false);

        var syncReportItems = await CreateSyncReportItems(
                syncReports,
                missing,
                scoroTasks,
                scoroUsersByServerUserId,
                cancellationToken)
            .ConfigureAwait(false);
            
        WriteToLogger(syncReportItems);

        // Only the items and the sync start and end times are passed in; the report's Id and
        // SentUtcTime are not set in this method.
        var scoroSyncReport = ScoroSyncReport.CreateNew(
            syncReportItems,
            syncStartUtcTime,
            syncEndUtcTime);

        await _syncReportDatabase.SaveAsync(scoroSyncReport, cancellationToken).ConfigureAwait(false);
    }

    private async Task DeleteOldSyncReports(CancellationToken cancellationToken = default)
    {
        var currentUtcDate = Clock.DateTimeUtcNow();
        // Cutoff example: if now is noon on day 40, the limit is noon on day 9. A report sent at
        // 11:59 on day 9 is deleted, and one sent exactly at noon is kept, because the comparison
        // below is strictly less than.
        var utcReportDayLimit = currentUtcDate.AddDays(-DayLimit);

        var entriesToDelete = (await _syncReportDatabase
            .GetAllAsync(cancellationToken).ConfigureAwait(false))
            .Where(r => r.SentUtcTime < utcReportDayLimit)
            .ToArray();
            
        foreach (var item in entriesToDelete)
        {
            // Each delete gets CancellationToken.None, so a cancellation requested after the
            // reports are read does not stop the remaining deletes.
            await _syncReportDatabase.DeleteAsync(item.Id, CancellationToken.None).ConfigureAwait(false);
        }
    }

    private async Task<ScoroSyncReportItem[]> CreateSyncReportItems(
        ScoroUpdateReport[] syncReports,
        TagDaySummary[] missing,
        ScoroTask[] scoroTasks,
        IReadOnlyDictionary<int, ScoroReportUser> scoroUsersByServerUserId,
        CancellationToken cancellationToken = default)
    {
        // ToDictionary throws if two tasks share an EventId. Every update below must refer to an
        // EventId in scoroTasks, or the tag lookup throws KeyNotFoundException.
        var scoroTaskById = scoroTasks.ToDictionary(x => x.EventId);
        var reportItems = new List<ScoroSyncReportItem>();

        //Get the users with Username and UserId
        var users = await _userDatabase.GetUsersAsync(
            cancellationToken,
            scoroUsersByServerUserId.Keys.ToArray());
        // Keyed by CyveTor user id. The pairing below indexes this dictionary with every key of
        // scoroUsersByServerUserId, so a user that GetUsersAsync does not return makes it throw.
        // Two entries with the same Scoro UserId also make that ToDictionary throw.
        var cyvetorUsersWithNameById = users.ToDictionary(x => x.UserId, u => new CyveTorUser(u.UserId, u.Username));

        //Which CyveTor user corresponds to the scoro user
        var serverUsersByScoroUserId = scoroUsersByServerUserId.ToDictionary(
            x => x.Value.UserId,
            x => (scoroUser: x.Value, cyvetorUser:cyvetorUsersWithNameById[x.Key]));

        // Each update result becomes exactly one report item, in input order.
        if (syncReports.IsNullOrEmpty() == false)
        {
            reportItems.AddRange(syncReports.Select(x =>
            {
                // Before is preferred when present, and After supplies user, event and start date
                // when Before is null; if both are null this dereference throws. The null side
                // still shows as a null old or new duration.
                var timeEntry = x.Update.Before ?? x.Update.After;
                var serverUser = serverUsersByScoroUserId[timeEntry.UserId];
                return new ScoroSyncReportItem(
                    scoroUser: serverUser.scoroUser,
                    cyveTorUser: serverUser.cyvetorUser,
                    tag: scoroTaskById[timeEntry.EventId].EventName,
                    eventId: timeEntry.EventId,
                    date: timeEntry.StartDateTime.ToDateOnly(),
                    oldDuration: x.Update.Before?.Duration,
                    newDuration: x.Update.After?.Duration,
                    exception: x.Exception?.ToString(),
                    syncUtcTime: x.SyncUtcTime);
            }));
        }

        // Summaries with no Scoro task become error items: EventId and new duration are left at
        // their defaults, the summary's duration is kept as the old duration, and the sync time is
        // taken from the clock rather than the sync run. The exception text comes from an
        // exception that is never thrown, so it holds the type name and message but no stack
        // trace.
        if (missing.IsNullOrEmpty() == false)
        {
            reportItems.AddRange(missing.Select(m => 
                new ScoroSyncReportItem(
                    scoroUser: serverUsersByScoroUserId[m.ScoroUserId].scoroUser,
                    cyveTorUser: serverUsersByScoroUserId[m.ScoroUserId].cyvetorUser,
                    tag: m.Tag,
                    eventId: default,
                    date: m.Date,
                    oldDuration: m.Duration,
                    newDuration: default,
                    exception: new Exception("Task not found in Scoro").ToString(),
                    syncUtcTime: Clock.DateTimeUtcNow())));
        }

        return reportItems.ToArray();
    }

    /// <summary>
    /// An unknown id yields null translations and an empty list. Otherwise each stored item becomes
    /// one row, kept in stored order.
    /// </summary>
    public async Task<SyncReportItemsModel> GetSyncReportItemsAsync(
        int id,
        CancellationToken cancellationToken = default)
    {
        var report = await _syncReportDatabase.GetAsync(id, cancellationToken).ConfigureAwait(false);

        if (report is null)
        {
            return new SyncReportItemsModel(null, Array.Empty<SyncReportItemModel>());
        }

        // Every label is looked up by key in translation.Mapper, so each of these keys must be
        // present in the cached translation.
        var translation = await _translationCache.GetTranslationAsync(cancellationToken: cancellationToken)
            .ConfigureAwait(false);
        var translationModel = new SyncReportItemsTranslationsModel(
            ScoroUserText: translation.Mapper["scoro.scoroUser"],
            CyveTorUserText: translation.Mapper["scoro.cyveTorUser"],
            ScoroTaskText: translation.Mapper["scoro.scoroTask"],
            TagDateText: translation.Mapper["scoro.tagDate"],
            OldDurationText: translation.Mapper["scoro.oldDuration"],
            NewDurationText: translation.Mapper["scoro.newDuration"],
            SyncUtcTimeText: translation.Mapper["scoro.syncUtcTime"],
            SyncStatusText: translation.Mapper["scoro.syncStatus"],
            SyncOkText: translation.Mapper["scoro.syncOk"],
            SyncErrorText: translation.Mapper["scoro.syncError"]);

        var syncItemModels = report.SyncReportItems.Select(x =>
        {
            // For example, username "x" with UserId 7 gives "x [#7]"; the task text uses the same
            // "[#id]" form with EventId.
            var scoroUserText =  $"{x.ScoroUser.Username} [#{x.ScoroUser.UserId}]";
            var cyveTorUserText = x.CyveTorUser.Username;
            var taskText =$"{x.Tag} [#{x.EventId}]";
            var tagDate = x.Date;
            // The cast keeps null as null, so a row shows no old or new duration where that side
            // of the update was missing.
            var oldDuration = (TimeSpanSeconds?)x.OldDuration;
            var newDuration = (TimeSpanSeconds?)x.NewDuration;

            return new SyncReportItemModel(
                ScoroUserText: scoroUserText,
                CyveTorUserText: cyveTorUserText,
                ScoroTaskText: taskText,
                TagDate: tagDate,
                OldDuration: oldDuration,
                NewDuration: newDuration,
                Exception: x.Exception,
                SyncUtcTime: x.SyncUtcTime);
        }).ToArray();

        return new SyncReportItemsModel(translationModel, syncItemModels);
    }

    public async Task<SyncReportsModel> GetSyncReportsAsync(CancellationToken cancellationToken = default)
    {
        var reports = await GetAllSyncReportsAsync(cancellationToken).ConfigureAwait(false);

        // GetAllSyncReportsAsync maps both a null and an empty result to null, so either case
        // gives null translations and no rows.
        if (reports is null ) { return new SyncReportsModel(null, Array.Empty<SyncReportModel>()); }

        var translation = await _translationCache.GetTranslationAsync(cancellationToken: cancellationToken)
            .ConfigureAwait(false);
        var translationModel = new SynReportsTranslationsModel(
            SyncStartTimeUtcText: translation.Mapper["scoro.syncStartTimeUtc"],
            SyncEndTimeUtcText: translation.Mapper["scoro.syncEndTimeUtc"],
            SyncDurationText: translation.Mapper["scoro.syncDurationInSeconds"],
            SyncNumberOfTagsText: translation.Mapper["scoro.syncNumberOfTags"],
            NumberOfErrorsText: translation.Mapper["scoro.noOfErrors"]);

        var syncModels = reports.Select(x => new SyncReportModel(
            x.Id,
            x.SyncStartUtcTime,
            x.SyncEndUtcTime,
            TimeSpanSeconds.FromSeconds((long)((x.SyncEndUtcTime - x.SyncStartUtcTime).TotalSeconds)),
            x.SyncReportItems.Length,
            x.SyncReportItems.Count(i => i.Exception is not null))).ToArray();

        return new SyncReportsModel(translationModel, syncModels);
    }

    private async Task<ScoroSyncReport[]?> GetAllSyncReportsAsync(CancellationToken cancellationToken = default)
    {
        var scoroSyncReports = await _syncReportDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);

        // Returning null here lets callers handle a null and an empty store with one null check.
        if (scoroSyncReports.IsNullOrEmpty())
        {
            return null;
        }

        return scoroSyncReports;
    }

    /// <summary>
    /// Every item is logged at Debug level, and only the CyveTor user id is written, not the name.
    /// Items with exception text are prefixed "Error" and also get that text; all other items are
    /// prefixed "OK".
    /// </summary>
    private void WriteToLogger(ScoroSyncReportItem[] reportItems)
    {
        foreach (var reportItem in reportItems)
        {
            var cyveTorUserId = reportItem.CyveTorUser.UserId;

            if (reportItem.Exception is null)
            {
                _logger.LogDebug(
                    "OK " +
                    $"Sync time: {reportItem.SyncUtcTime}, " +
                    $"User: CyveTorUsers: {cyveTorUserId};" +
                    $"Tag: {reportItem.Tag}, " +
                    $"EventId: {reportItem.EventId}, " +
                    $"Date: {reportItem.Date}, " +
                    $"Old Duration: {reportItem.OldDuration}," +
                    $"New Duration: {reportItem.NewDuration},");
            }
            else
            {
                _logger.LogDebug(
                    "Error " +
                    $"Sync time: {reportItem.SyncUtcTime}, " +
                    $"User: CyveTorUsers: {cyveTorUserId};" +
                    $"Tag: {reportItem.Tag}, " +
                    $"EventId: {reportItem.EventId}, " +
                    $"Date: {reportItem.Date}, " +
                    $"Old Duration: {reportItem.OldDuration}," +
                    $"New Duration: {reportItem.NewDuration}," +
                    $"Exception: {reportItem.Exception}");
            }
        }
    }
}
