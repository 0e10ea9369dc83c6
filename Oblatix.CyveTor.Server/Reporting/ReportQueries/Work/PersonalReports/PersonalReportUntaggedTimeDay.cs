/*
 * One day of the untagged-time report: computer usage and untagged time in seconds, with the day's
 * work type.
 */
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.WorkDay;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.Work.PersonalReports;

public sealed record PersonalReportUntaggedTimeDay(DateOnly Date, TimeSpanSeconds ComputerUsageTime, TimeSpanSeconds UntaggedTime, DayWorkTypeInfoViewModel DayType);
