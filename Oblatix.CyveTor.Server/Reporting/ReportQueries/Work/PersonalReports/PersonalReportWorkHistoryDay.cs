/*
 * One day of the work history: its work, expected and overtime seconds, its leave type if any,
 * whether it precedes the first active date, and the status Type that sorts it.
 */
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Dashboard;
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.WorkDay;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.Work.PersonalReports;

public sealed record PersonalReportWorkHistoryDay(DateOnly Date, DayWorkTypeInfoViewModel DayType, TimeSpanSeconds WorkTime, TimeSpanSeconds ExpectedWorkTime,
    TimeSpanSeconds Overtime, bool IsBeforeFirstActiveDate, LeaveTypeWithTranslatedName? LeaveType, PersonalReportWorkHistoryType Type);
