/*
 * Builds HTML mails for two models: the account mail with a set-password link, and the team daily
 * report with its tables. Every text and URL is HTML-encoded. Create wraps the body in a page
 * whose heading repeats the subject.
 */
using System.Net;
using System.Net.Mail;
using Oblatix.CyveTor.Server.Controllers.WebSite.Shared.Login;
using Oblatix.CyveTor.Server.DataExport;
using Oblatix.CyveTor.Server.Mailing.SummaryReportMail.Team.Daily;
using Oblatix.CyveTor.Server.Mailing.UserAccountMail;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.Mailing;

/// <summary>
/// The HTML mails of the models: a page with the subject as its heading, then the model's
/// paragraphs and tables, texts from the model's translation.
/// </summary>
public class MailGenerator(GlobalAppSettings appSettings)
{
    public Mail GenerateMailMessages(string from, string[] recipients, UserAccountMailModel model)
    {
        // CreatePassword picks the activation text; any other type gets the password reset text.
        var text = model.Translation.Mapper[model.Type == SetPasswordType.CreatePassword ? "emailMessage.activationMailText" : "emailMessage.passwordResetMailText"];
        return Create(from, recipients, model.Subject,
            $"<p>{Encode(text)}</p><p><a href=\"{Encode(model.Url)}\">{Encode(model.Translation.Mapper["emailMessage.setPassword"])}</a></p>");
    }

    public Mail GenerateMailMessages(string from, string[] recipients, TeamDailyReportMailModel model)
    {
        var snapshot = appSettings.GetSnapshot();
        // Report keys are looked up under the "emailMessage." prefix, so "productivity" becomes
        // "emailMessage.productivity".
        string T(string key) => model.Translation.Translate("emailMessage." + key);
        // Durations follow the statistics time span format and decimal separator from the settings
        // snapshot, which is taken once per mail.
        string Time(TimeSpanSeconds time) => ServerExportHelper.GetTimespanString(time, snapshot.GetDisplayStatisticsTimeSpanFormat(), snapshot.GetDisplayDecimalSeparator());
        // Clock times show as hours and minutes, such as 08:05; a missing time is an empty cell.
        string Clock(TimeOnlyMinutes? time) => time?.ToTimeSpan().ToString(@"hh\:mm") ?? "";
        // Every cell is encoded, and a null cell becomes empty.
        string Row(params object?[] cells) => "<tr>" + string.Concat(cells.Select(a => $"<td>{Encode(a?.ToString() ?? "")}</td>")) + "</tr>";
        string Table(string titleKey, IEnumerable<string> rows)
        {
            var html = string.Concat(rows);
            // A table with no rows is left out together with its heading.
            return html == "" ? "" : $"<h3>{Encode(T(titleKey))}</h3><table>{html}</table>";
        }

        // Previous may be null, and the time cells then stay empty.
        var (day, previous) = (model.Comparison.Current, model.Comparison.Previous);
        var summary = model.Summary;
        // The comparison table always has its header row, and its office row is added only when
        // the day has workplace data. The other tables may vanish when empty.
        return Create(from, recipients, model.Subject, string.Concat(
            Table("teamComparison", [
                Row("", model.Date, model.PreviousWorkDay),
                Row(T("productivity"), day.ProductivityPercentage + "%", previous?.ProductivityPercentage + "%"),
                Row(T("activeTime"), day.ActivePercentage + "%", previous?.ActivePercentage + "%"),
                Row(T("workTime"), Time(day.WorkTime), previous == null ? "" : Time(previous.WorkTime)),
                Row(T("overtime"), Time(day.Overtime), previous == null ? "" : Time(previous.Overtime)),
                day.Workplace == null ? "" : Row(T("office"), day.Workplace.OfficePercentage + "%", previous?.Workplace?.OfficePercentage + "%")]),
            Table("topCategories", (model.Categories?.Current ?? []).Select(a => Row(a.Name, a.Percentage + "%"))),
            Table("mostProductive", model.TopUsers.Select(a => Row(a.Name))),
            Table("workStatuses", summary.WorkStatuses.Select(a => Row(a.Name, T(a.Missing ? "missing" : "onLeave")))),
            Table("workTimeViolations", summary.WorkTimeViolations.Select(a => Row(a.Name, Time(a.WorkTime), Time(a.ExpectedWorkTime), Time(a.Difference)))),
            Table("startEndViolations", summary.StartEndViolations.Select(a => Row(a.Name, Clock(a.LateArrival), Clock(a.EarlyLeave)))),
            Table("upcomingLeaves", summary.UpcomingLeaves.Select(a => Row(a.Name, a.Dates)))));
    }

    /// <summary>
    /// The sender and each recipient are parsed as mail addresses, and the subject is encoded again
    /// for the heading.
    /// </summary>
    private static Mail Create(string from, string[] recipients, string subject, string body)
        => new(new MailAddress(from), recipients.Select(a => new MailAddress(a)).ToArray(), subject,
            $"<!DOCTYPE html><html><body style=\"font-family:sans-serif\"><h2>{Encode(subject)}</h2>{body}</body></html>", []);

    private static string Encode(string text) => WebUtility.HtmlEncode(text);
}
