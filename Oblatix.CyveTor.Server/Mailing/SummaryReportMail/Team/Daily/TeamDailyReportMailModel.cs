using Oblatix.CyveTor.Server.Mailing.SummaryReportMail.Team.Daily.Report;
using Oblatix.CyveTor.Shared.TranslationServices;

namespace Oblatix.CyveTor.Server.Mailing.SummaryReportMail.Team.Daily;

/// <summary>
/// A team's daily report mail: its day against the previous work day, top categories and users,
/// who is away or broke the rules, and the leaves coming.
/// </summary>
public sealed record TeamDailyReportMailModel(string Subject, DateOnly Date, DateOnly? PreviousWorkDay, TeamReportTeamDailyComparison Comparison,
    TeamReportDayCategoriesComparison? Categories, TeamDailyReport Summary, TeamReportUserEfficiency[] TopUsers, ITranslation Translation);
