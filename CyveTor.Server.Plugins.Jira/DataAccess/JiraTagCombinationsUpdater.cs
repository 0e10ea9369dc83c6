using System.Text.RegularExpressions;
using CyveTor.Server.Plugins.Jira.DataAccess.Models;
using CyveTor.Server.Plugins.Jira.Settings;
using Oblatix.CyveTor.Plugins.TagCombinationsStore;
using Oblatix.CyveTor.Server.Plugins.TagCombinationsStore.Models;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Json;

namespace CyveTor.Server.Plugins.Jira.DataAccess;

/// <summary>
/// Offers the tenant's Jira issues as tag combinations: one tag per issue, "KEY-1 Summary", after
/// the starting tags; stored only when they changed.
/// </summary>
public class JiraTagCombinationsUpdater(DataProvider dataProvider, ITagCombinationStore tagCombinationStore, GlobalAppSettings appSettings)
{
    public const string DefaultStartingTag = "Jira";

    public async Task InitStoredTagCombinationForTenantAsync(CancellationToken cancellationToken)
    {
        var startingTags = appSettings.GetSnapshot().GetJiraSettings()?.StartingTags ?? [DefaultStartingTag];
        var combinations = await dataProvider.GetIssuesAsync(cancellationToken)
            .Select(issue => new StoredTagCombination([FormatTag(issue)], null, issue.Key))
            .ToArrayAsync(cancellationToken).ConfigureAwait(false);
        var eTag = new { startingTags, combinations }.ToDotNetJson(JsonOptions.Default).GetHashAsBase64String();
        if (await tagCombinationStore.GetETagAsync(cancellationToken).ConfigureAwait(false) != eTag)
            await tagCombinationStore.SaveAsync(new StoredTagCombinations(combinations, startingTags, eTag), cancellationToken).ConfigureAwait(false);
    }

    public static string FormatTag(Issue issue) => $"{issue.Key} {issue.Summary}".Trim();

    /// <summary>
    /// The issue key a tag starts with ("KEY-1" of "KEY-1 Summary"); null for other tags.
    /// </summary>
    public static string? GetIssueKey(string tag) => Regex.Match(tag, @"^[A-Za-z][A-Za-z0-9_]*-\d+(?=\s|$)") is { Success: true } match ? match.Value : null;
}
