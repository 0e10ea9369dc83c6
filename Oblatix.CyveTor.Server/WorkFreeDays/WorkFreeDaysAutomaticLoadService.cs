/*
 * Refreshes the stored work-free days from the remote service for the current year and the next
 * ten years. With multitenancy enabled this runs once per user, each inside a scope built from
 * that user's context; otherwise it runs once. Each refresh groups the stored days and the fetched
 * days by year. For every year in range that is not marked for manual entry and has fetched data,
 * the fetched days replace the stored ones, and all other years are kept. The merged set is then
 * written back and committed through a settings updater.
 */
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.TimeProviders;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.WorkFreeDays;

public class WorkFreeDaysAutomaticLoadService
{
    private readonly GlobalAppSettings _globalAppSettings;
    private readonly IMultitenancySettings _multitenancySettings;
    private readonly IUserDatabase _userDatabase;
    private readonly UserContextFactory _userContextFactory;
    private readonly IUserContextScopeFactory _userContextScopeFactory;
    private readonly WorkFreeDaysHttpClient _workFreeDaysHttpClient;
    /// <summary>
    /// The refreshed span is the current year plus this many later years, so 11 years in all: for
    /// year Y, that is Y through Y+10.
    /// </summary>
    private const int YearRange = 10;

    public WorkFreeDaysAutomaticLoadService(
        GlobalAppSettings globalAppSettings,
        IMultitenancySettings multitenancySettings,
        IUserDatabase userDatabase,
        UserContextFactory userContextFactory,
        IUserContextScopeFactory userContextScopeFactory,
        WorkFreeDaysHttpClient workFreeDaysHttpClient)
    {
        _globalAppSettings = globalAppSettings;
        _multitenancySettings = multitenancySettings;
        _userDatabase = userDatabase;
        _userContextFactory = userContextFactory;
        _userContextScopeFactory = userContextScopeFactory;
        _workFreeDaysHttpClient = workFreeDaysHttpClient;
    }

    public async Task StartRefreshingWorkFreeDaysAsync(CancellationToken cancellationToken)
    {
        if (_multitenancySettings.Enabled)
        {
            var multitenantUsers = await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false);
            foreach (var multitenantUser in multitenantUsers)
            {
                var tenantContext = await _userContextFactory.CreateAsync(multitenantUser, cancellationToken).ConfigureAwait(false);
                // The scope is disposed once this user's refresh finishes and before the next user
                // is handled.
                using (_userContextScopeFactory.Create(tenantContext))
                {
                    await RefreshWorkFreeDaysForTenantAsync(cancellationToken).ConfigureAwait(false);
                }
            }
        }
        else
        {
            await RefreshWorkFreeDaysForTenantAsync(cancellationToken).ConfigureAwait(false);
        }

    }


    private async Task RefreshWorkFreeDaysForTenantAsync(CancellationToken cancellationToken)
    {
        var appSettingsSnapshot = _globalAppSettings.GetSnapshot();
        var countryCode = appSettingsSnapshot.GetWorkFreeDaysCountryCode();
        // When no country code is set, nothing is fetched and the stored days are left untouched.
        if (countryCode == null)
        {
            return;
        }
        
        var manualEntryYears = appSettingsSnapshot.GetWorkFreeDaysManualEntryYears();
        var currentYear = Clock.DateTimeUtcNow().Year;
        // Stored days are keyed by year so that fetched years can overwrite whole years. Past
        // years and years the service does not return stay as they were.
        var currentSpecialWorkDays = appSettingsSnapshot.GetWorkFreeDays().Values
            .GroupBy(a => a.Date.Year)
            .ToDictionary(a => a.Key, a => a.ToArray());
        // The same span is requested from the service, with the current year as the first year and
        // current year plus YearRange as the last.
        var allSpecialWorkDays = (await _workFreeDaysHttpClient.GetWorkFreeDaysForYearsRange(currentYear, currentYear + YearRange, countryCode, cancellationToken))
            .GroupBy(a => a.Date.Year)
            .ToDictionary(a => a.Key, a => a.ToArray());
        var refreshYears = Enumerable.Range(currentYear, YearRange + 1);
        // Manual-entry years are never overwritten. For example, with the current year Y and
        // manual years {Y+1}, years Y and Y+2 through Y+10 are refreshed.
        var yearsToRefresh = manualEntryYears.IsNullOrEmpty() ? refreshYears : refreshYears.Except(manualEntryYears);
        foreach (var year in yearsToRefresh)
        {
            // A year with no fetched days keeps its stored days instead of being cleared.
            if (allSpecialWorkDays.TryGetValue(year, out var yearDays))
                currentSpecialWorkDays[year] = yearDays;
        }

        using var updater = await _globalAppSettings.GetUpdaterAsync(cancellationToken).ConfigureAwait(false);
        // All years are flattened into one array that replaces the whole setting. WhereNotNull
        // drops any day for which Create returns null.
        updater.SetWorkFreeDays(currentSpecialWorkDays.SelectMany(a => a.Value).Select(SpecialWorkDaySettings.Create).WhereNotNull().ToArray());
        await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
    }
}
