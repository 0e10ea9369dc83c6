/*
 * Saves a list of work-free days and replaces whatever is stored. With multitenancy enabled, the
 * updater is limited to a "User" scope keyed by the current tenant's user id. Otherwise the global
 * scope is used.
 */
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Multitenancy;

namespace Oblatix.CyveTor.Server.WorkFreeDays;

public class WorkFreeDaysService
{
    private readonly ITenantAccessor _tenantAccessor;
    private readonly GlobalAppSettings _globalAppSettings;
    private readonly IMultitenancySettings _multitenancySettings;

    public WorkFreeDaysService(
        ITenantAccessor tenantAccessor,
        GlobalAppSettings globalAppSettings,
        IMultitenancySettings multitenancySettings)
    {
        _tenantAccessor = tenantAccessor;
        _globalAppSettings = globalAppSettings;
        _multitenancySettings = multitenancySettings;
    }

    public static string WorkFreeDayDateFormat = "yyyy-MM-dd";

    public async Task SaveAsync(WorkDayWithName[] days, CancellationToken cancellationToken)
    {
        // In multitenant mode, _tenantAccessor must already hold a tenant when this runs, because
        // its user id selects the scope.
        var updater = _multitenancySettings.Enabled
            ? await _globalAppSettings.GetUpdaterAsync(
                [
                    new SettingsScope("User", _tenantAccessor.Tenant.UserId.ToString())
                ],
                cancellationToken: cancellationToken).ConfigureAwait(false)
            : await _globalAppSettings.GetUpdaterForGlobalScopeAsync(cancellationToken).ConfigureAwait(false);

        // The updater is disposed after the commit, and also when the commit throws.
        using (updater)
        {
            updater.SetWorkFreeDays(days.Select(SpecialWorkDaySettings.Create).ToArray());
            await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
        }
    }
}
