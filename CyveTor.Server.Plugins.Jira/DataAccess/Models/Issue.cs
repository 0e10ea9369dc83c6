/*
 * A Jira issue's id, its key and a summary that may be absent.
 */
namespace CyveTor.Server.Plugins.Jira.DataAccess.Models;

public record Issue(string Id, string Key, string? Summary);
