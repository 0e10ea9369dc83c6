/*
 * Reconciles local time entries with remote Jira worklogs by keying both on user, date, normalized
 * description and issue. A matched pair whose durations differ yields an update from the old
 * worklog to a copy with the local duration. An unmatched remote worklog yields an update with no
 * new side. Each leftover local entry yields an update with no old side.
 */
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Time;
using CyveTor.Server.Plugins.Jira.DataAccess.Models;
using CyveTor.Server.Plugins.Jira.Sync.LocalTime;

namespace CyveTor.Server.Plugins.Jira.Sync.Update;

/// <summary>
/// Creates a list of updates off list of <see cref="LocalTimeEntry"/> and list of <see cref="Worklog"/> items.
/// </summary>
public static class UpdateFactory
{
	public static JiraUpdate[] CreateUpdates(bool isCloud, LocalTimeEntry[] localEntries,
		Worklog[] remoteEntries)
	{
		List<JiraUpdate> updates = [];

		// Keys treat null and empty notes alike, and duplicate keys make ToDictionary throw.
		Dictionary<TimeEntryKey, LocalTimeEntry> localEntriesDict = localEntries.ToDictionary(
			lt => new TimeEntryKey(lt.JiraUserId!, lt.Date,
				string.IsNullOrEmpty(lt.Notes) ? null : lt.Notes, lt.IssueKey!));

		foreach (Worklog jiraTimeEntry in remoteEntries)
		{
			TimeEntryKey key = CreateKey(jiraTimeEntry);
			if (localEntriesDict.TryGetValue(key, out LocalTimeEntry? localEntry))
			{
				if (localEntry.Duration != TimeSpanSeconds.FromSeconds(jiraTimeEntry.TimeSpentSeconds))
				{
					updates.Add(new(jiraTimeEntry, jiraTimeEntry with
					{
						TimeSpentSeconds = (int)localEntry.Duration * 60
					}));
				}

				// Removing the match leaves only unmatched local entries for the AddRange below,
				// and a second remote worklog with the same key then falls to the else branch.
				localEntriesDict.Remove(key);
			}
			else
			{
				updates.Add(new(jiraTimeEntry, null));
			}
		}

		// Outside cloud, notes get a " [CyveTor]" suffix, or become just that when empty.
		updates.AddRange(localEntriesDict.Select(x => new JiraUpdate(null,
			LocalTimeEntry.ToWorklog(isCloud
				? x.Value
				: x.Value with
				{
					Notes = string.IsNullOrEmpty(x.Value.Notes)
						? " [CyveTor]"
						: x.Value.Notes + " [CyveTor]"
				}))));

		return [..updates];
	}

	private static TimeEntryKey CreateKey(Worklog worklog)
	{
		// Mirrors the local key, where empty comments become null so that they match empty notes.
		return new(worklog.Author.MustNotBeNull().JiraUserId,
			worklog.Started.ToDateOnly(),
			string.IsNullOrEmpty(worklog.Comment) ? null : worklog.Comment,
			worklog.IssueKey
		);
	}

	private record TimeEntryKey(string JiraAccountId, DateOnly Date, string? Description, string IssueKey);
}
