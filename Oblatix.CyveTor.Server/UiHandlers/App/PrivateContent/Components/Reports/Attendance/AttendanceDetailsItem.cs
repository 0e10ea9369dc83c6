/*
 * Builds one attendance row per day of a date range by merging leave records with per-user daily
 * work summaries. Leaves are first expanded into per-date entries and grouped by date. Then, for
 * each day, they are grouped again by leave type to get that day's leave lists. Users on leave
 * that day are excluded from the work-based evaluation. Every other user gets a status from
 * CreateAttendanceUser. The attendanceFilter value decides which statuses and leave lists appear:
 * 0 active rows, 1 absent or no-data rows, 2 leave lists. A single-user report shows all of them.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Attendance;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Leave.Models;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.Reporting.ReportQueries.GroupWork;
using Oblatix.CyveTor.Server.WorkFreeDays;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Attendance;

public class AttendanceDetailsItem
{
  public DateOnly Date { get; set; }

  public required DayWorkTypeInfoModel DayType { get; set; }

  public AttendanceUser[]? Users { get; set; }

  public LeaveTypeWithUsernames[]? LeaveTypesWithUsers { get; set; }

  public static AttendanceDetailsItem[] CreateFromResult(DateOnly fromDate, DateOnly toDate, DateOnly today,
    int minActiveTimeInSeconds, RangeService rangeService, LeaveWithUser[]? leaves, int attendanceFilter,
    bool isSingleUser, IReadOnlyDictionary<DateOnly, WorkDayWithName> workFreeDays,
    IReadOnlyDictionary<DateOnly, WorkDayWithName> additionalWorkDays,
    Dictionary<DayWorkSummaryGroup, Dictionary<DateOnly, GroupDayWorkSummary[]>> groupedDayWorkSummaries,
    DayStartShift dayStartShift)
  {
    #region leaves

    var dateItems = leaves?.SelectMany(a => { return LeavesByDate.CreateFromResult(a, rangeService, fromDate, toDate, workFreeDays, additionalWorkDays); })
      .GroupBy(a => { return a.Date; })
      .ToArray();

    #endregion

    var items = rangeService.GetAllDays(fromDate, toDate).Select(date =>
    {
      // GroupBy gives each date at most one group, so SingleOrDefault finds either that day's
      // leaves or null.
      var dayItems = dateItems?.SingleOrDefault(i => { return i.Key == date; })?.GroupBy(p => p.Type.Name).ToArray();
      var leaveTypeWithUsers = GetLeaveTypesWithUsers(dayItems);

      return new AttendanceDetailsItem
      {
        Date = date,
        DayType = DayWorkTypeInfoModel.Create(date, workFreeDays, additionalWorkDays, date.IsWeekend()),
        Users =
          leaveTypeWithUsers?.Length == 0
            ? null
            : groupedDayWorkSummaries.Select(r =>
              {
                // Users listed under any leave type that day get a null entry here, so Users can
                // hold nulls next to real rows.
                if (leaveTypeWithUsers?.SelectMany(c => c.Usernames).Contains(r.Key.Name) != true)
                {
                  return CreateAttendanceUser(minActiveTimeInSeconds, r, date, today, attendanceFilter, isSingleUser,
                    dayStartShift);
                }

                return null;
              })
              .ToArray(),
        LeaveTypesWithUsers = attendanceFilter == 2 || isSingleUser
          ? leaveTypeWithUsers
          : null
      };
    });

    return items.ToArray();
  }

  private static AttendanceUser? CreateAttendanceUser(int minActiveTimeInSeconds,
    KeyValuePair<DayWorkSummaryGroup, Dictionary<DateOnly, GroupDayWorkSummary[]>> groupedDayWorkSummaries,
    DateOnly date, DateOnly today, int attendanceFilter, bool isSingleUser, DayStartShift dayStartShift)
  {
    // A missing date yields a default pair whose Value is null, which the empty check below treats
    // like an empty summary.
    var summary = groupedDayWorkSummaries.Value.SingleOrDefault(n => n.Key == date);
    if (summary.Value.IsNullOrEmpty())
    {
      if (attendanceFilter == 1 || isSingleUser)
      {
        return new AttendanceUser(groupedDayWorkSummaries.Key.Name, AttendanceStatus.NoData, false, false);
      }

      return null;
    }

    // A day whose summaries all have zero active time counts as Absent only up to today; later
    // dates are NoData.
    if (summary.Value.All(day => day.ActiveTime == TimeSpanSeconds.Zero))
    {
      if (attendanceFilter == 1 || isSingleUser)
      {
        if (date > today)
        {
          return new AttendanceUser(groupedDayWorkSummaries.Key.Name, AttendanceStatus.NoData, false, false);
        }
        
        return new AttendanceUser(groupedDayWorkSummaries.Key.Name, AttendanceStatus.Absent, false, false);
      }

      return null;
    }

    if (attendanceFilter != 0 && !isSingleUser)
    {
      return null;
    }

    // Averages of start and end times, adjusted by dayStartShift, give the day's span in seconds.
    var duration = RangeService.GetDuration(
      (int)summary.Value.AverageStartTime(day => day.DayInterval?.Start, dayStartShift).Value.ToTimeSpanSeconds(),
      (int)summary.Value.AverageEndTime(day => day.DayInterval?.End, dayStartShift).Value.ToTimeSpanSeconds());

    // For example, if the duration is 25200 and the minimum is 28800, didHitMinTime is false and
    // ended is true.
    var didHitMinTime = duration >= minActiveTimeInSeconds;
    var ended = !didHitMinTime;

    return new AttendanceUser(groupedDayWorkSummaries.Key.Name, AttendanceStatus.Active, didHitMinTime, ended);
  }

  private static LeaveTypeWithUsernames[]? GetLeaveTypesWithUsers(IGrouping<string, LeavesByDate>[]? dayItems)
  {
    var leaveTypeWithUsers = new List<LeaveTypeWithUsernames>();
    // Returns null rather than an empty array when the day has no leaves.
    if (dayItems == null || !dayItems.Any())
    {
      return null;
    }

    foreach (var types in dayItems)
    {
      // The first entry's type stands for the whole group and sets the color used to pick display
      // names.
      var one = types.First();
      leaveTypeWithUsers.Add(new LeaveTypeWithUsernames(one.Type,
        // 1 color can be for more than 1 leave, so we select by color first, then add usernames of 
        // all users with type with same color   
        types.Where(a => a.Type.Color == one.Type.Color).Select(i => i.DisplayName).ToArray()));
    }

    return leaveTypeWithUsers.ToArray();
  }
}
