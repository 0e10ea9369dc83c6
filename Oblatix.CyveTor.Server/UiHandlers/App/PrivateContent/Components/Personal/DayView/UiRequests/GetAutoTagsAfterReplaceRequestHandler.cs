/*
 * Computes in memory, without saving anything, what the rule sets would look like after a
 * find/replace on the names of the selected sets. First the selected sets are keyed and their
 * names are run through FindAndReplace, which gives a new name per key. Next every existing set is
 * grouped by its key with the new name applied. Sets that end up with equal keys merge into one,
 * and the rules of the others are appended to the first. Finally, ApplyToTheseAutoTags references
 * to names that no longer exist are rewritten to their replacement names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Oblatix.CyveTor.Client.Plugins.Tags.TagEditor;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Tags;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.DayView.UiRequests;

public class GetAutoTagsAfterReplaceRequestHandler : IRequestHandler<GetAutoTagsAfterReplaceRequest, GetAutoTagsAfterReplaceResponse>
{
    public Task<GetAutoTagsAfterReplaceResponse> Handle(GetAutoTagsAfterReplaceRequest request, CancellationToken cancellationToken)
    {
        // Build tags to update: selected auto-tags from request
        var tagsToUpdate = request.ExistingAutoTags
            .Where(e => request.SelectedAutoTagIds.Contains(e.Id))
            .Select(autoTag =>
            {
                // The i-th output of FindAndReplace is later paired with the i-th entry here by
                // position, so this array's order must match the order of names fed to it.
                var key = AutoTagModelUniqueKey.GetUniqueKeyFromReplace(autoTag);
                return new KeyValuePair<AutoTagModelUniqueKey, string>(key, key.Name);
            })
            .ToArray();

        // Find-and-replace to compute new names
        var replacementMap = tagsToUpdate
            .Select(r => r.Key.Name)
            .FindAndReplace(
                string.IsNullOrEmpty(request.Find) ? "" : TagUtil.GetTagCombinationDisplayKeyFromName(request.Find),
                string.IsNullOrEmpty(request.Replace) ? "" : TagUtil.GetTagCombinationDisplayKeyFromName(request.Replace)
            )
            .Select((newValue, i) => new KeyValuePair<AutoTagModelUniqueKey, string>(tagsToUpdate[i].Key, newValue))
            .ToDictionary(r => r.Key, r => r.Value);

        // Apply new names and merge rules
        var tags = request.ExistingAutoTags
            .Select(autoTagViewItem =>
            {
                // Keys are records, so grouping compares them by value. A selected set whose new
                // name makes its key equal to another set's key falls into that set's group.
                return new { Key = AutoTagModelUniqueKey.GetUniqueKeyFromReplace(autoTagViewItem), Item = autoTagViewItem };
            })
            .GroupBy(x => x.Key with { Name = replacementMap.GetValueOrDefault(x.Key, x.Key.Name) })
            .Select(x =>
            {
                // Descending on a bool puts true first, so a set already carrying the group's name
                // wins, then the lowest Order. Example: "Job" (Order 1) renamed into group "Work"
                // with an existing "Work" (Order 5) keeps "Work" as the base.
                var autoTags = x
                    .OrderByDescending(a => a.Item.Name == x.Key.Name)
                    .ThenBy(a => a.Item.Order)
                    .ToArray();

                var autoTagViewItem = autoTags.First().Item;
                // The with expression yields a new record, so the request's item keeps its old
                // name.
                autoTagViewItem = autoTagViewItem with { Name = x.Key.Name };

                foreach (var item in autoTags.Skip(1))
                {
                    // GetUniqueRules is checked against the rules gathered so far, so each merge
                    // only adds rules the base doesn't already have.
                    autoTagViewItem = autoTagViewItem with
                    {
                        Rules = autoTagViewItem.Rules
                            .Concat(ReplaceAutoTagModel.GetUniqueRules(autoTagViewItem, item.Item.Rules))
                            .ToArray()
                    };
                }

                return autoTagViewItem;
            })
            .ToArray();

        // Names of the resulting tags
        string[] existingNames = tags.Select(x => x.Name).Distinct().ToArray();

        // Build names map: old name -> new name
        var replacedNames = replacementMap
            .DistinctBy(x => x.Key.Name)
            .ToDictionary(x => x.Key.Name, x => x.Value);

        // Build rule rename mapping for referenced names that no longer exist: old name -> new name
        var renameRuleNames = tags
            .SelectMany(at => at.ApplyToTheseAutoTags)
            .Distinct()
            .Where(name => !existingNames.Contains(name))
            .Select(oldName => (oldName, replacedNames.TryGetValue(oldName, out var newValue) ? newValue : null))
            .Where(x => x.Item2 != null)
            .ToDictionary(x => x.Item1, x => x.Item2);

        // Update rules in all tags that reference renamed tags
        foreach (var tag in tags.ToArray())
        {
            // Only references whose old name is absent from the result and appears in the replaced
            // names are rewritten. If several selected sets shared one old name, DistinctBy kept
            // only the first mapping for it.
            foreach (var (oldRuleName, i) in tag.ApplyToTheseAutoTags.Select((x, i) => (x, i)).ToArray())
            {
                if (renameRuleNames.TryGetValue(oldRuleName, out var newName))
                {
                    tag.ApplyToTheseAutoTags[i] = newName ?? throw new ArgumentNullException(nameof(newName));
                }
            }
        }

        var response = new GetAutoTagsAfterReplaceResponse(tags);
        // No work is awaited, so the completed result is wrapped directly.
        return Task.FromResult(response);
    }
}
