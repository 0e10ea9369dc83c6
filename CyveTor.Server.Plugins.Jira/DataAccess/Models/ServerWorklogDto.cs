/*
 * Turns a Jira Server worklog into the shared Worklog, carrying the comment as sent.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace CyveTor.Server.Plugins.Jira.DataAccess.Models;

/// <summary>
/// A worklog as Jira Server sends it; started like "2024-05-06T09:00:00.000+0200".
/// </summary>
public record ServerWorklogDto(int Id, JiraUserDto? Author, string? Comment, string Started, int TimeSpentSeconds)
{
    public static Worklog ToWorklog(ServerWorklogDto dto, string issueKey)
        => new(dto.Id, issueKey, dto.Author is null ? null : new WorklogAuthor(dto.Author.JiraUserId), dto.Comment, ParseStarted(dto.Started), dto.TimeSpentSeconds);

    /// <summary>
    /// Jira's offset lacks a colon, so "+0200" becomes "+02:00" before parsing; DateTime keeps
    /// 09:00 and drops the offset rather than converting it to UTC.
    /// </summary>
    public static DateTime ParseStarted(string started)
        => DateTimeOffset.Parse(Regex.Replace(started, @"([+-]\d\d)(\d\d)$", "$1:$2"), CultureInfo.InvariantCulture).DateTime;
}
