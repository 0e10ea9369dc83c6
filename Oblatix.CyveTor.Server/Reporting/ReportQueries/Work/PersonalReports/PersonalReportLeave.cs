using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Dashboard;

namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.Work.PersonalReports;

/// <summary>
/// The user's next leave after today (all null without one).
/// </summary>
public sealed record PersonalReportLeave(DateOnly? From, DateOnly? To, LeaveTypeWithTranslatedName? LeaveType);
