/*
 * Turns a Jira Cloud worklog into the shared Worklog: the comment is flattened to plain text, and
 * started is parsed with the Server parser because both use the same timestamp form.
 */
using System.Text.Json;

namespace CyveTor.Server.Plugins.Jira.DataAccess.Models;

/// <summary>
/// A worklog as Jira Cloud sends it; the comment is text (API 2) or a document (API 3).
/// </summary>
public record CloudWorklogDto(int Id, JiraUserDto? Author, JsonElement? Comment, string Started, int TimeSpentSeconds, WorklogPropertyDto[]? Properties)
{
    public static Worklog ToWorklog(CloudWorklogDto dto, string issueKey, bool canUpdate)
        => new(dto.Id, issueKey, dto.Author is null ? null : new WorklogAuthor(dto.Author.JiraUserId), dto.Comment is { } comment ? GetText(comment) : null,
            ServerWorklogDto.ParseStarted(dto.Started), dto.TimeSpentSeconds, canUpdate);

    /// <summary>
    /// Walks a document recursively: {"content":[{"content":[{"text":"Hi"}]}]} yields "Hi".
    /// Paragraphs are joined with no separator, and nodes giving null add nothing.
    /// </summary>
    private static string? GetText(JsonElement element) => element.ValueKind switch
    {
        JsonValueKind.String => element.GetString(),
        JsonValueKind.Object when element.TryGetProperty("text", out var text) => text.GetString(),
        JsonValueKind.Object when element.TryGetProperty("content", out var content) => string.Concat(content.EnumerateArray().Select(GetText)),
        _ => null
    };
}
