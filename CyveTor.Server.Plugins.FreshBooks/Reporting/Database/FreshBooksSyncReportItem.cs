using CyveTor.Server.Plugins.FreshBooks.DataAccess.Models;
using Oblatix.CyveTor.Shared.Time;

namespace CyveTor.Server.Plugins.FreshBooks.Reporting.Database;

/// <summary>
/// One time entry of a sync run: the users, the task (its text and ids), the day, the durations
/// before and after (null where there was or is no entry) and the error text if it failed.
/// </summary>
public record FreshBooksSyncReportItem(FreshBooksReportUser FreshBooksUser, CyveTorUser CyveTorUser, string Tag, int ProjectId, int? ServiceId,
    DateOnly Date, TimeSpanMinutes? OldDuration, TimeSpanMinutes? NewDuration, string? Exception, DateTime SyncUtcTime);
