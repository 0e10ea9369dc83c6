/*
 * Pairs a Jira update with an optional exception message string.
 */
using CyveTor.Server.Plugins.Jira.DataAccess.Models;

namespace CyveTor.Server.Plugins.Jira.Sync.Update;

public record JiraUpdateReportSerializer(JiraUpdate Update, string? ExceptionMessage);
