/*
 * A Jira user's display name, optional email, Jira id and time zone.
 */
namespace CyveTor.Server.Plugins.Jira.DataAccess.Models;

public record JiraUserWithTimeZone(string DisplayName, string? EmailAddress, string JiraUserId, TimeZoneInfo TimeZone);
