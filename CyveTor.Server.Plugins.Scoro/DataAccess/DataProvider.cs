/*
 * Wraps the paged Scoro data-access calls and turns each page of DTOs into domain objects. Most
 * read methods ask DataAccessApi for page 1, 2, 3 and so on until a page comes back null or empty.
 * They drop repeated ids within each page and map the rest through FromDto. GetTasksAsync joins
 * open tasks with recently completed ones, using a window read from the current settings snapshot.
 * GetAllNeededTasksAsync merges an id lookup and a name lookup into one task per name, while the
 * write methods turn a ScoroTimeEntry into a request and pass it on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Oblatix.CyveTor.Shared.AppSettings;
using CyveTor.Server.Plugins.Scoro.Settings;
using CyveTor.Server.Plugins.Scoro.DataAccess.Models;
using Oblatix.CyveTor.Shared;
using System.Threading;
using Oblatix.CyveTor.Shared.Helpers;
using System.Runtime.CompilerServices;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.TimeProviders;

namespace CyveTor.Server.Plugins.Scoro.DataAccess
{
    public class DataProvider
    {
        private readonly DataAccessApi _dataAccessApi;
        private readonly ILogger<DataProvider> _logger;
        private readonly GlobalAppSettings _appSettings;

        public DataProvider(DataAccessApi dataAccessApi, ILogger<DataProvider> logger, GlobalAppSettings appSettings)
        {
            _dataAccessApi = dataAccessApi;
            _logger = logger;
            _appSettings = appSettings;
        }

        /// <summary>
        /// Collects tasks matching the given names one page at a time. A null page becomes an empty
        /// array, which ends the loop. DistinctBy only works within a single page, so a task that
        /// appears on two pages is added twice.
        /// </summary>
        public async Task<ScoroTask[]> GetTasksByNamesAsync(string[] taskNames, CancellationToken cancellationToken)
        {
            var taskList = new List<ScoroTask>();
            int newPage = 1;
            ScoroTaskDto[] tasks;
            do
            {
                tasks = (await _dataAccessApi.GetTasksByNamesAsync(taskNames, newPage, cancellationToken).ConfigureAwait(false))
                    ?.DistinctBy(x => x.EventId)
                    .ToArray() ?? [];

                if (tasks is not null && tasks.Length != 0)
                {
                    taskList.AddRange(tasks.Select(ScoroTask.FromDto));
                }

                newPage++;
            }
            while (tasks is not null && tasks.Length != 0);

            return taskList.ToArray();
        }

        /// <summary>
        /// Returns the not-completed tasks first, followed by the completed ones. If the settings
        /// snapshot, the Scoro settings or ResolvedWithinDays is null, no completed tasks are
        /// fetched. For example, with ResolvedWithinDays of 7 and today being day 10, the cutoff is
        /// 10 - 7 - 1, which is day 2.
        /// </summary>
        public async Task<ScoroTask[]> GetTasksAsync(CancellationToken cancellationToken)
        {
            var result = await GetNotCompletedTasksAsync(cancellationToken)
                .ConfigureAwait(false);

            var additionalTasks = _appSettings.GetSnapshot()?.GetScoroSettings()?
                .ResolvedWithinDays is not int days ? [] : 
                await GetCompletedTasksAsync(Clock.Today().AddDays(-days - 1), cancellationToken);

            return [.. result, .. additionalTasks];
        }

        /// <summary>
        /// Pages through tasks completed after the given date, stopping at the first null or empty
        /// page. Repeated EventIds are removed only within each page.
        /// </summary>
        private async Task<ScoroTask[]> GetCompletedTasksAsync(DateOnly? completedAfter,
            CancellationToken cancellationToken)
        {
            var taskList = new List<ScoroTask>();
            int newPage = 1;
            ScoroTaskDto[] tasks;
            do
            {
                tasks = await _dataAccessApi.GetCompletedTasksAsync(completedAfter, newPage, cancellationToken).ConfigureAwait(false);

                if (tasks is not null && tasks.Length != 0)
                {
                    taskList.AddRange(tasks.DistinctBy(t => t.EventId).Select(ScoroTask.FromDto));
                }

                newPage++;
            }
            while (tasks is not null && tasks.Length != 0);

            return taskList.ToArray();
        }

        /// <summary>
        /// Uses the same paging loop as the completed-task query, but the request carries no date
        /// filter.
        /// </summary>
        private async Task<ScoroTask[]> GetNotCompletedTasksAsync(CancellationToken cancellationToken)
        {
            var taskList = new List<ScoroTask>();
            int newPage = 1;
            ScoroTaskDto[] tasks;
            do
            {
                tasks = await _dataAccessApi.GetNotCompletedTasksAsync(newPage, cancellationToken).ConfigureAwait(false);

                if (tasks is not null && tasks.Length != 0)
                {
                    taskList.AddRange(tasks.DistinctBy(c => c.EventId).Select(ScoroTask.FromDto));
                }

                newPage++;
            }
            while (tasks is not null && tasks.Length != 0);

            return taskList.ToArray();
        }

        /// <summary>
        /// Pages through all projects, removing repeated ProjectIds within each page before
        /// mapping.
        /// </summary>
        public async Task<ScoroProject[]> GetAllProjectsAsync(CancellationToken cancellationToken)
        {
            var projectList = new List<ScoroProject>();
            int newPage = 1;
            ScoroProjectDto[] projects;
            do
            {
                projects = await _dataAccessApi.GetProjectsAsync(newPage, cancellationToken).ConfigureAwait(false);

                if (projects is not null && projects.Length != 0)
                {
                    projectList.AddRange(projects.DistinctBy(c => c.ProjectId).Select(ScoroProject.FromDto));
                }

                newPage++;
            }
            while (projects is not null && projects.Length != 0);

            return projectList.ToArray();
        }

        /// <summary>
        /// Streams tasks created between from and to. The next page is requested only after the
        /// caller has consumed every task from the previous page. EnumeratorCancellation lets a
        /// token passed through WithCancellation reach each page request. An early stop by the
        /// caller means no further pages are fetched.
        /// </summary>
        public async IAsyncEnumerable<ScoroTask> GetTasksByCreatedFilterAsync(DateTime from, DateTime to,
            [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            ScoroTaskDto[] tasks;
            int newPage = 1;
            do
            {
                tasks = await _dataAccessApi.GetTasksForCreatedRange(from, to, newPage, cancellationToken).ConfigureAwait(false);
                if (tasks is not null && tasks.Length != 0)
                {
                    foreach (var task in tasks.DistinctBy(x => x.EventId))
                    {
                        yield return ScoroTask.FromDto(task);
                    }
                }

                newPage++;
            }
            while (tasks is not null && tasks.Length != 0);
        }

        /// <summary>
        /// Gets tasks by id first, then runs a name search for names the id results do not cover.
        /// Tasks with ProjectId 0 are discarded before grouping. Names are grouped
        /// case-insensitively, so both the dictionary and the later ContainsKey check ignore case.
        /// </summary>
        public async Task<ScoroTask[]> GetAllNeededTasksAsync(int[] ids, string[] scoroTaskNames, CancellationToken cancellationToken = default)
        {
            var scoroTasks = await GetTasksByIdsAsync(ids, cancellationToken).ConfigureAwait(false);

            var tasksByName = scoroTasks
                .Where(x => x.ProjectId != 0)
                .GroupBy(e => e.EventName, StringComparer.OrdinalIgnoreCase).Select(t =>
                {
                    // Keeps the highest EventId for each name. For example, "Design" with id 12
                    // and "design" with id 15 collapse to the id 15 task, which is then keyed by
                    // its own EventName.
                    var task = t.ToArray().MaxBy(eid => eid.EventId);
                    // Logs only when more than one task shares a name, listing every candidate and
                    // the one chosen.
                    if (t.ToArray().Length > 1)
                    {
                        _logger.LogInformation($"Found multiple tasks with same name: {t.ToArray().Length} " +
                                               $"{string.Join(" ", t.ToArray().Select(x => $"task Id: {x.EventId}, task Name: {x.EventName}, " +
                                                                                           $"project Id: {x.ProjectId}"))}" +
                                               $" Selected task:" +
                                               $"task Id: {task.EventId}, " +
                                               $"task Name: " +
                                               $"{task.EventName}, " +
                                               $"project Id: {task.ProjectId}");
                    }

                    return task;
                }).ToDictionary(t => t.EventName, StringComparer.OrdinalIgnoreCase);
            
            // With no names requested, only the id results are returned and no name search is
            // made.
            if (scoroTaskNames is null)
            {
                return [.. tasksByName.Values];
            }
            
            // Only names not already matched by an id lookup go to the name search. Distinct
            // removes exact duplicates only, so names differing just in case can still both be
            // sent.
            var namesToFetch = scoroTaskNames
                .Where(a => tasksByName.IsNullOrEmpty() || !tasksByName.ContainsKey(a))
                .Distinct()
                .ToArray();

            // Unlike the id results, name-search results are not filtered by ProjectId, so a task
            // with ProjectId 0 can be added here.
            foreach (var fetchedTask in await GetTasksByNamesAsync(namesToFetch, cancellationToken).ConfigureAwait(false))
            {
                // TryAdd keeps a task already found by id when the name search returns one with
                // the same name. Among the name search results, the first one seen for a name wins.
                tasksByName.TryAdd(fetchedTask.EventName, fetchedTask);
            }

            return [.. tasksByName.Values];
        }

        /// <summary>
        /// Pages through tasks matching the given ids. A null page is turned into an empty array,
        /// which stops the loop.
        /// </summary>
        public async Task<ScoroTask[]> GetTasksByIdsAsync(int[] taskIds, CancellationToken cancellationToken)
        {

            var taskList = new List<ScoroTask>();
            int newPage = 1;
            ScoroTaskDto[] tasks;
            do
            {
                tasks = (await _dataAccessApi.GetTasksByIdsAsync(newPage, taskIds, cancellationToken).ConfigureAwait(false))
                    ?.DistinctBy(x => x.EventId).ToArray() ?? [];

                if (tasks is not null && tasks.Length != 0)
                {
                    taskList.AddRange(tasks.Select(ScoroTask.FromDto));
                }

                newPage++;
            }
            while (tasks is not null && tasks.Length != 0);

            return taskList.ToArray();
        }

        /// <summary>
        /// Builds a request from the entry and returns the DTO that the API gives back for the new
        /// entry.
        /// </summary>
        public async Task<ScoroTimeEntryDto> CreateTimeEntryAsync(ScoroTimeEntry timeEntry, CancellationToken cancellationToken)
        {
            var entryRequest = ScoroTimeEntryRequest.CreateFromTimeEntry(timeEntry);
            return await _dataAccessApi.CreateTimeEntryAsync(entryRequest,
                cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends the whole entry, rebuilt as a request, and returns nothing to the caller.
        /// </summary>
        public async Task ModifyTimeEntryAsync(ScoroTimeEntry timeEntry, CancellationToken cancellationToken)
        {
            var entryRequest = ScoroTimeEntryRequest.CreateFromTimeEntry(timeEntry);
            await _dataAccessApi.ModifyTimeEntryAsync(entryRequest, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Deletes by id only and returns no result.
        /// </summary>
        public async Task DeleteTimeEntryAsync(int timeEntryId, CancellationToken cancellationToken)
        {
            await _dataAccessApi.DeleteTimeEntryAsync(timeEntryId,
                cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Passes the account and password through and returns the token unchanged.
        /// </summary>
        public async Task<UserToken> AuthenticateAsync(string account, string password, CancellationToken cancellationToken)
        {
            return await _dataAccessApi.AuthenticateAsync(account, password, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Forwards the company id, key and subdomain to the API check. The method completes
        /// without returning a value.
        /// </summary>
        public async Task TestApiKeyAuthentication(string companyId, string apiKey, string subDomain,
            CancellationToken cancellationToken)
        {
            await _dataAccessApi.TestApiKeyAuthentication(companyId, apiKey, subDomain, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Collects time entries for the given users with a positive duration.
        /// </summary>
        public async Task<ScoroTimeEntry[]> GetNonZeroDurationTimeEntriesAsync(DateTime from, DateTime to, int[] scoroUserIds,
            CancellationToken cancellationToken)
        {
            var timeEntryList = new List<ScoroTimeEntry>();
            int newPage = 1;
            ScoroTimeEntryDto[] entries;
            do
            {
                // The end date is moved one day later before each request, so a range from day 1
                // to day 5 is requested as day 1 to day 6.
                entries = await _dataAccessApi.GetTimeEntriesForRangeAsync(from, to.AddDays(1), scoroUserIds, newPage, cancellationToken)
                    .ConfigureAwait(false);

                if (entries is not null && entries.Length != 0)
                {
                    // Entries with a zero or negative duration are filtered out here. Paging still
                    // follows the raw page length, so a page made up only of zero-duration entries
                    // does not end the loop. Entries are not deduplicated by id.
                    timeEntryList.AddRange(entries
                        .Where(x => x.Duration > TimeSpanMinutes.Zero)
                        .Select(ScoroTimeEntry.FromDto));
                }
                
                newPage++;
            }
            while (entries is not null && entries.Length != 0);

            return timeEntryList.ToArray();
        }
    }
}
