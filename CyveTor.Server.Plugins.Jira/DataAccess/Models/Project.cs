/*
 * A Jira project's id, name and key, and whether it can be browsed.
 */
namespace CyveTor.Server.Plugins.Jira.DataAccess.Models;

public record Project(string Id, string Name, string Key, bool CanBrowse);
