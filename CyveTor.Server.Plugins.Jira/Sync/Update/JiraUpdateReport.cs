/*
 * Pairs a Jira update with the exception it raised and the UTC sync time.
 */
using CyveTor.Server.Plugins.Jira.DataAccess.Models;

namespace CyveTor.Server.Plugins.Jira.Sync.Update;

public record JiraUpdateReport(JiraUpdate Update, Exception Exception, DateTime SyncUtcTime);
