namespace CyveTor.Server.Plugins.Jira.DataAccess.Models;

/// <summary>
/// A worklog to add or change on Jira Cloud, marked with CyveTor's property.
/// </summary>
public record CreateCloudWorklogRequestBody(string? Comment, string Started, int TimeSpentSeconds, WorklogPropertyDto[] Properties)
{
    public static CreateCloudWorklogRequestBody CreateFromWorklog(Worklog worklog, TimeZoneInfo timeZoneInfo)
        => new(worklog.Comment, CreateServerWorklogRequestBody.FormatStarted(worklog.Started, timeZoneInfo), worklog.TimeSpentSeconds,
            [WorklogPropertyDto.CyveTorSource]);
}
