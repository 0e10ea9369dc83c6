/*
 * Builds tag combinations from FreshBooks projects and their services, hashes them into an ETag
 * and saves them to the tag combination store after invalidating the tag combinations cache. The
 * full update runs once, or once per user inside that user's context scope when multitenancy is
 * on, and only where a FreshBooks admin user with a refresh token is configured. It skips saving
 * when the new ETag matches the stored one. The last-hour update merges recently changed projects
 * into the stored set, keyed by project and service id. Both public update methods go through the
 * same SingleInstanceTask instance.
 */
#region

using System.Text.Json;
using Oblatix.CyveTor.Plugins.TagCombinationsStore;
using Oblatix.CyveTor.Server;
using Oblatix.CyveTor.Server.Plugins.TagCombinationsStore.Models;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Http;
using Oblatix.CyveTor.Shared.Json;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Users;
using CyveTor.Server.Plugins.FreshBooks.Constants;
using CyveTor.Server.Plugins.FreshBooks.DataAccess.Models;
using CyveTor.Server.Plugins.FreshBooks.Settings;
using Microsoft.Extensions.Logging;

#endregion

namespace CyveTor.Server.Plugins.FreshBooks.DataAccess;

public class FreshBooksTagCombinationsUpdater
{
    private readonly GlobalAppSettings _appSettings;
    private readonly DataProvider _dataProvider;
    private readonly IPluginSecretProtector _secretProtector;
    private readonly ILogger<FreshBooksTagCombinationsUpdater> _logger;
    private readonly IMultitenancySettings _multitenancySettings;
    private readonly IUserAccessor _userAccessor;
    private readonly IUserContextScopeFactory _userContextScopeFactory;
    private readonly UserContextFactory _userContextFactory;
    private readonly TagCombinationsCache _tagCombinationsCache;
    private readonly ITagCombinationStore _tagCombinationStore;
    private readonly IUserDatabase _userDatabase;
    /// <summary>
    /// Shared by UpdateFreshBooksServicesAsync and UpdateFreshBooksServicesForLastHourAsync, which
    /// pass false and true respectively as the second argument.
    /// </summary>
    private readonly SingleInstanceTask _updaterSingleInstanceTask = new();

    public FreshBooksTagCombinationsUpdater(
        ILogger<FreshBooksTagCombinationsUpdater> logger,
        GlobalAppSettings appSettings,
        IMultitenancySettings multitenancySettings,
        IUserDatabase userDatabase,
        IUserContextScopeFactory userContextScopeFactory,
        UserContextFactory userContextFactory,
        IPluginSecretProtector secretProtector,
        TagCombinationsCache tagCombinationsCache,
        ITagCombinationStore tagCombinationStore,
        IUserAccessor userAccessor,
        DataProvider dataProvider)
    {
        _logger = logger;
        _appSettings = appSettings;
        _multitenancySettings = multitenancySettings;
        _userDatabase = userDatabase;
        _userContextScopeFactory = userContextScopeFactory;
        _userContextFactory = userContextFactory;
        _secretProtector = secretProtector;
        _tagCombinationsCache = tagCombinationsCache;
        _tagCombinationStore = tagCombinationStore;
        _userAccessor = userAccessor;
        _dataProvider = dataProvider;
    }

    /// <summary>
    /// Returns the Task&lt;bool&gt; produced by the single-instance task unchanged.
    /// </summary>
    public Task<bool> UpdateFreshBooksServicesAsync(CancellationToken cancellationToken = default)
    {
        return _updaterSingleInstanceTask.ExecuteIfNotRunningAsync(
            () => DoUpdateFreshBooksServicesAsync(cancellationToken),
            false);
    }

    private async Task DoUpdateFreshBooksServicesAsync(CancellationToken cancellationToken)
    {
        try
        {
            _logger.LogDebug("Updating FreshBooks services started.");

            // In multitenant mode SaveTagCombinationsAsync reads _userAccessor.User.UserId, so the
            // update for each user runs inside the scope created from that user's context.
            if (_multitenancySettings.Enabled)
            {
                // ToDictionary throws if two users share a UserId.
                var users = (await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false))
                    .ToDictionary(x => x.UserId);

                foreach (var user in users)
                {
                    var userContext = await _userContextFactory.CreateAsync(user.Value, cancellationToken)
                        .ConfigureAwait(false);
                    using (_userContextScopeFactory.Create(userContext))
                    {
                        var snapshot = _appSettings.GetSnapshot(SettingsScopes.User(user.Key));
                        // Users with no FreshBooks admin user, or with one that has no refresh
                        // token, are skipped.
                        if (snapshot.GetFreshBooksAdminUser(_secretProtector)?.RefreshToken != null)
                        {
                            await UpdateTagCombinations(cancellationToken).ConfigureAwait(false);
                        }
                    }
                }
            }
            else
            {
                var snapshot = _appSettings.GetSnapshot();
                if (snapshot.GetFreshBooksAdminUser(_secretProtector)?.RefreshToken != null)
                {
                    await UpdateTagCombinations(cancellationToken).ConfigureAwait(false);
                }
            }
        }
        finally
        {
            _logger.LogDebug("Updating FreshBooks services ended.");
        }
    }

    /// <summary>
    /// Passing null as the old ETag means the comparison in GetNewTagCombinationsAsync never
    /// matches, so the freshly built list is saved. Unlike the update methods, this does not use
    /// the single-instance task and does not check for a refresh token.
    /// </summary>
    public async Task InitStoredTagCombinationForTenantAsync(CancellationToken cancellationToken = default)
    {
        var newCombinations = await GetNewTagCombinationsAsync(null, cancellationToken);

        if (newCombinations != null)
        {
            await SaveTagCombinationsAsync(newCombinations, cancellationToken)
                .ConfigureAwait(false);
        }
    }

    public async Task UpdateFreshBooksServicesForLastHourAsync(CancellationToken cancellationToken = default)
    {
        await _updaterSingleInstanceTask.ExecuteIfNotRunningAsync(
            () => DoUpdateFreshBooksServicesForLastHourAsync(cancellationToken),
            true);
    }

    private async Task DoUpdateFreshBooksServicesForLastHourAsync(CancellationToken cancellationToken = default)
    {
        // A null result from the store yields an empty dictionary. Otherwise, each entry is keyed
        // by the project and service ids read back from its CustomData JSON, and ToDictionary
        // throws on a duplicate key.
        var allCombinations = await _tagCombinationStore.GetAsync().ConfigureAwait(false);
        var tagCombinationsByIds = allCombinations?.TagCombinations.ToDictionary(
            x =>
            {
                var customData = JsonSerializer.Deserialize<FreshBooksTagCombinationCustomData>(x.CustomData, JsonOptions.Default);
                return new ProjectServiceIdsKey(customData.ProjectId, customData.ServiceId);
            }) ?? new Dictionary<ProjectServiceIdsKey, StoredTagCombination>();

        var snapshot = _appSettings.GetSnapshot();
        var freshBooksSettings = snapshot.GetFreshBooksSettings();

        var anyNewData = false;
        IReadOnlyDictionary<int, FreshBooksClient> clientsById = null;
        // Clients are fetched only when ShowClientName is set. Otherwise clientsById stays null
        // and CreateTagList adds no client tag.
        if (freshBooksSettings?.ShowClientName ?? false)
        {
            var clients = await _dataProvider.GetClientsAsync(cancellationToken)
                .ToArrayAsync(cancellationToken)
                .ConfigureAwait(false);
            clientsById = clients.ToDictionary(x => x.Id);
        }

        // Each returned project overwrites its own entry and the entries for its current services.
        // Stored entries for other projects, and for services not listed on this project, are kept
        // as they are.
        await foreach (var project in _dataProvider.GetProjectsForLastHourAsync()
                           .WithCancellation(cancellationToken))
        {
            // A null service id marks the project-level combination.
            var projectKey = new ProjectServiceIdsKey(project.Id, null);
            tagCombinationsByIds[projectKey] = new StoredTagCombination([.. CreateTagList(project, null, clientsById)],null,new FreshBooksTagCombinationCustomData(
                    project.Id, null, project.Members?.Select(x => x.Id).ToArray()).ToDotNetJson(JsonOptions.Default)) ;
            foreach (var service in project.Services)
            {
                var key = new ProjectServiceIdsKey(project.Id, service.Id);
                tagCombinationsByIds[key] = new StoredTagCombination([.. CreateTagList(project, service, clientsById)],null,new FreshBooksTagCombinationCustomData(
                        project.Id, service.Id, project.Members?.Select(x => x.Id).ToArray()).ToDotNetJson(JsonOptions.Default)) ;
            }

            anyNewData = true;
        }

        // When the last-hour query returns no projects, nothing is saved and the cache is not
        // invalidated.
        if (anyNewData)
        {
            // Sorting by key fixes the order so that the same set of combinations always hashes to
            // the same ETag, whatever order the dictionary held them in.
            var newTagCombinations = tagCombinationsByIds.OrderBy(x => x.Key).Select(x => x.Value).ToArray();
            var newETag = CreateETag(newTagCombinations);

            var newData = new StoredTagCombinations(newTagCombinations, null, newETag);
            await SaveTagCombinationsAsync(newData, cancellationToken).ConfigureAwait(false);
        }
    }

    private async Task UpdateTagCombinations(CancellationToken cancellationToken = default)
    {
        var oldETag = await _tagCombinationStore.GetETagAsync(cancellationToken).ConfigureAwait(false);
        // Returns null when the built list hashes to the stored ETag. In that case, the store and
        // cache are left untouched.
        var newData = await GetNewTagCombinationsAsync(oldETag, cancellationToken).ConfigureAwait(false);
        if (newData == null)
        {
            return;
        }

        await SaveTagCombinationsAsync(newData, cancellationToken).ConfigureAwait(false);
    }

    private async Task<StoredTagCombinations> GetNewTagCombinationsAsync(string oldETag, CancellationToken cancellationToken = default)
    {
        var projects = await _dataProvider.GetProjectsAsync(cancellationToken)
            .ToArrayAsync(cancellationToken)
            .ConfigureAwait(false);

        var snapshot = _appSettings.GetSnapshot();
        var freshBooksSettings = snapshot.GetFreshBooksSettings();

        IReadOnlyDictionary<int, FreshBooksClient> clientsById = null;
        if (freshBooksSettings?.ShowClientName ?? false)
        {
            var clients = await _dataProvider.GetClientsAsync(cancellationToken)
                .ToArrayAsync(cancellationToken)
                .ConfigureAwait(false);
            clientsById = clients.ToDictionary(x => x.Id);
        }

        var tagCombinations = new List<StoredTagCombination>();

        // For each project, the project-level entry comes first and then one entry per service, in
        // the order the data provider returned them. For example, project 5 with services 1 and 2
        // yields the combinations (5, null), (5, 1) and (5, 2).
        foreach (var project in projects)
        {
            tagCombinations.Add(new StoredTagCombination([.. CreateTagList(project, null, clientsById)],null,new FreshBooksTagCombinationCustomData(
                    project.Id, null, project.Members?.Select(x => x.Id).ToArray()).ToDotNetJson(JsonOptions.Default)));

            // The member ids stored in CustomData are the project's members and are repeated on
            // every service entry of that project.
            tagCombinations.AddRange(project.Services.Select(service => new StoredTagCombination([.. CreateTagList(project, service, clientsById)],null,new FreshBooksTagCombinationCustomData(
                    project.Id, service.Id, project.Members?.Select(y => y.Id).ToArray()).ToDotNetJson(JsonOptions.Default))));
        }

        var newETag = CreateETag(tagCombinations);
        // newETag is never null, so a null oldETag never matches.
        if (newETag.Equals(oldETag))
        {
            return null;
        }

        return new StoredTagCombinations(tagCombinations, null, newETag);
    }

    private static string CreateETag(IEnumerable<StoredTagCombination> tagCombinations)
    {
        // The ETag is the Base64 hash of the JSON-serialized list wrapped in double quotes, so any
        // change to the tags, their order or the custom data produces a different ETag.
        return "\"" + HashHelper.GetHashAsBase64String(tagCombinations.ToJson()) + "\"";
    }

    private Task SaveTagCombinationsAsync(StoredTagCombinations tagCombinations, CancellationToken cancellationToken)
    {
        // The cache is invalidated before the store is written. The key is the current user's id
        // in multitenant mode and null otherwise.
        _tagCombinationsCache.InvalidateCache(_multitenancySettings.Enabled ? _userAccessor.User.UserId : null);
        return _tagCombinationStore.SaveAsync(tagCombinations, cancellationToken);
    }

    /// <summary>
    /// Yields an optional client tag first. A project-level entry then gets the formatted project
    /// tag. A service entry gets the plain project title followed by the formatted service tag.
    /// </summary>
    private IEnumerable<string> CreateTagList(
        FreshBooksProject project,
        FreshBooksService service,
        IReadOnlyDictionary<int, FreshBooksClient> clientsById)
    {
        if(clientsById != null && project.ClientId.HasValue)
        {
            // A client id that is missing from the dictionary yields null, and then no client tag
            // is added.
            var client = clientsById.GetValueOrDefault(project.ClientId.Value);
            if (client != null)
            {
                // A non-empty Organization takes precedence over the client's personal name. If
                // both Organization and FirstName are empty, no client tag is produced.
                if (!client.Organization.IsNullOrEmpty())
                {
                    yield return client.Organization;
                }
                else if (!client.FirstName.IsNullOrEmpty())
                {
                    // LastName is appended without a check, so a client with an empty last name
                    // gets a tag ending in a space.
                    yield return client.FirstName + " " + client.LastName;
                }
            }
        }

        // Without a service, the project's title appears only through the formatted project tag.
        if (service == null)
        {
            yield return FreshBooksTagFormatter.FormatTag(project.Id, project.Title);
        }
        else
        {
            yield return project.Title;
            yield return FreshBooksTagFormatter.FormatTag(project.Id, service.Id, service.Name);
        }
    }
}
