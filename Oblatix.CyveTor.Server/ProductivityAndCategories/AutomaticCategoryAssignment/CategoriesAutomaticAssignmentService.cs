/*
 * Assigns categories automatically to the application and web-site groups of the timelines in
 * scope that have no category assigned for the current tenant yet. It collects the unassigned
 * group keys from the activity reader and posts them to the categorisation service. Each returned
 * name is matched to an existing category or saved as a new one. The tenant's old assignment for
 * that group is then replaced, and everything is committed through one assignment updater.
 * Creating categories is serialised by an instance-wide lock, because the service is a singleton
 * and categories are shared by all tenants.
 */
using System.Net.Http.Json;
using Oblatix.CyveTor.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat.ApiKeyProvider;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.ServerTagging;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.AsyncHelpers;
using Oblatix.CyveTor.Shared.Json;
using Oblatix.CyveTor.Shared.ProductivityAndCategories.Settings;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport.ActivityReader;
using Oblatix.CyveTor.Shared.Timelines;

namespace Oblatix.CyveTor.Server.ProductivityAndCategories.AutomaticCategoryAssignment;

/// <summary>
/// Asks the categorisation service for the categories of the applications and web sites in the
/// tenant's timelines (every timeline without multitenancy) that have none yet, and assigns them.
/// The key's provider is resolved for each run, as it follows the multitenancy setting.
/// </summary>
public class CategoriesAutomaticAssignmentService(
    Func<IWebCatApiKeyProvider> apiKeyProvider,
    GlobalAppSettings appSettings,
    IHttpClientFactory httpClientFactory,
    ITimelineService timelineService,
    IActivityReader activityReader,
    AssignmentUpdaterFactory assignmentUpdaterFactory,
    CategoryDatabase categoryDatabase,
    IUserAccessor userAccessor,
    ServerTagTimelineService serverTagTimelineService,
    ILogger<CategoriesAutomaticAssignmentService> logger)
{
    /// <summary>The assigning user of assignments made without multitenancy.</summary>
    public const int NoTenantUserId = -1;

    /// <summary>
    /// Shared by every run, as the service is registered as a single instance.
    /// </summary>
    private readonly AsyncLock _lock = new();

    public async Task StartAutomaticCategoriesAssignmentAsync(CancellationToken cancellationToken)
    {
        // The key provider is resolved anew on each run, so a change to the multitenancy setting
        // takes effect without a restart.
        var apiKey = await apiKeyProvider().GenerateApiKey().ConfigureAwait(false);
        var serviceUrl = appSettings.GetSnapshot().GetAutomaticCategoriesServiceUrl();
        // A missing key or service address ends the run with a warning; nothing is read or
        // changed.
        if (string.IsNullOrEmpty(apiKey) || string.IsNullOrEmpty(serviceUrl))
        {
            logger.LogWarning("Categories are not assigned automatically: no categorisation API key or service address");
            return;
        }

        // With no current user, the run covers every owner's timelines and its assignments carry
        // NoTenantUserId (-1).
        var tenantId = userAccessor.HasValue ? userAccessor.User.UserId : NoTenantUserId;
        // Only application and document timelines are categorised. Without a tenant the owner
        // filter is skipped.
        var timelineKeys = (await timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false))
            .Where(a => (tenantId == NoTenantUserId || a.OwnerId == tenantId) && a.Schema?.Type.Name is "CyveTor/Applications" or "CyveTor/Documents")
            .Select(a => a.TimelineKey).ToArray();
        // Disposed when the method returns. Its changes are kept only if CommitAsync below is
        // reached.
        using var updater = await assignmentUpdaterFactory.CreateAsync(cancellationToken).ConfigureAwait(false);
        // Groups that already have a category for this tenant are skipped. An assignment with a
        // null category does not count, so such groups are sent again.
        var assigned = updater.Assignments.Where(a => a.UserId == tenantId && a.CategoryId != null).Select(a => a.GroupKey).ToHashSet();
        // Reads all activities of the selected timelines and keeps each distinct group key once.
        // Activities without a group are dropped.
        var groupKeys = await activityReader.GetAsync(new GetActivitiesQuery.General(timelineKeys), cancellationToken)
            .Select(a => a.Group?.Key).OfType<string>().Where(a => !assigned.Contains(a)).Distinct().ToArrayAsync(cancellationToken).ConfigureAwait(false);
        // Nothing is sent when every group already has a category.
        if (groupKeys.Length == 0)
        {
            return;
        }

        // Trailing slashes are trimmed, so an address with or without one gives a single slash
        // before "categorise".
        using var request = new HttpRequestMessage(HttpMethod.Post, $"{serviceUrl.TrimEnd('/')}/categorise")
        {
            Content = JsonContent.Create(new { Items = groupKeys }, options: JsonOptions.Default)
        };
        request.Headers.Add("X-Api-Key", apiKey);
        using var response = await httpClientFactory.CreateClient().SendAsync(request, cancellationToken).ConfigureAwait(false);
        // Any non-success status throws here, before any category or assignment is changed.
        response.EnsureSuccessStatusCode();
        // A null body is treated as an empty map, so no assignments are made.
        var categoryNamesByGroupKey = await response.Content.ReadFromJsonAsync<Dictionary<string, string>>(JsonOptions.Default, cancellationToken).ConfigureAwait(false) ?? [];

        // The tenants share the categories, and their runs go at once: new ones get their ids
        // under the lock, so no run saves over another's.
        using var _ = await _lock.LockAsync(cancellationToken).ConfigureAwait(false);
        var categories = await categoryDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
        // Group keys the service did not answer stay unassigned and are offered again on the next
        // run.
        foreach (var groupKey in groupKeys.Where(categoryNamesByGroupKey.ContainsKey))
        {
            var name = categoryNamesByGroupKey[groupKey];
            // Categories are matched by exact, case-sensitive name. Categories created earlier in
            // this loop are in the list, so two groups with the same new name share one category.
            var category = categories.FirstOrDefault(a => a.Name == name);
            if (category == null)
            {
                // The new id is the highest existing id plus one. With ids 3 and 7 it is 8. With
                // no categories, DefaultIfEmpty gives 0, so the first id is 1.
                category = new CategoryModel(categories.Select(a => a.CategoryId).DefaultIfEmpty().Max() + 1, name);
                categories.Add(category);
                await categoryDatabase.SaveAsync(category, cancellationToken).ConfigureAwait(false);
            }

            // Removes this tenant's earlier assignment for the group, including one with a null
            // category, so one assignment per tenant and group remains.
            updater.DeleteRange(a => a.UserId == tenantId && a.GroupKey == groupKey);
            // The assignment id is the tenant id and the group key joined by a slash: tenant 5 and
            // group "x" give "5/x".
            updater.Add(new Assignment($"{tenantId}/{groupKey}", tenantId, groupKey, category.CategoryId));
        }

        // The categories timelines sit in the server's environment, made on first use.
        await serverTagTimelineService.GetServerEnvironmentIdAsync(cancellationToken).ConfigureAwait(false);
        // All assignment changes are written together, after the server environment exists.
        await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
        logger.LogInformation("Categories assigned automatically to {Count} of {Total} applications and web sites", categoryNamesByGroupKey.Count, groupKeys.Length);
    }
}
