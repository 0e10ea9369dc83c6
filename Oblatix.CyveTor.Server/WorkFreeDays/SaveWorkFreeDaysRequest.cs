/*
 * Saves the work-free days settings in two steps. First the country and manual entry years are
 * written through a settings updater and committed. Then the day list is saved by the work-free
 * days service. When the country changed to a non-null value, the automatic load is scheduled to
 * run at once. The EditSettings permission is asserted before anything is read or written.
 */
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.WorkFreeDays;

/// <summary>
/// Saves the work-free days as edited, the country whose public holidays are loaded into the
/// years not entered by hand (ManualEntryYears), and loads them now when the country changed.
/// </summary>
[UiRequest(UiRequestAccess.Private)]
public record SaveWorkFreeDaysRequest(string? CountryCode, int[]? ManualEntryYears, WorkDayWithName[] Days) : IRequest<Unit>;

public class SaveWorkFreeDaysRequestHandler(
    WorkFreeDaysService workFreeDaysService,
    WorkFreeDaysAutomaticLoadScheduler workFreeDaysAutomaticLoadScheduler,
    GlobalAppSettings globalAppSettings,
    IMultitenancySettings multitenancySettings,
    ITenantAccessor tenantAccessor,
    IAuthorizationTokenAccessor authorizationTokenAccessor) : IRequestHandler<SaveWorkFreeDaysRequest, Unit>
{
    public async Task<Unit> Handle(SaveWorkFreeDaysRequest request, CancellationToken cancellationToken)
    {
        authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditSettings);
        bool countryChanged;
        // With multitenancy enabled, the settings go to the tenant user's scope; otherwise they go
        // to the global scope.
        var scopes = multitenancySettings.Enabled ? SettingsScopes.UserOnly(tenantAccessor.Tenant.UserId) : SettingsScopes.Global;
        using (var updater = await globalAppSettings.GetUpdaterAsync(scopes, cancellationToken).ConfigureAwait(false))
        {
            // The old country must be read before SetWorkFreeDaysCountryCode overwrites it, or a
            // change could never be detected.
            countryChanged = updater.GetWorkFreeDaysCountryCode() != request.CountryCode;
            updater.SetWorkFreeDaysCountryCode(request.CountryCode);
            updater.SetWorkFreeDaysManualEntryYears(request.ManualEntryYears);
            await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
        }

        await workFreeDaysService.SaveAsync(request.Days, cancellationToken).ConfigureAwait(false);
        if (countryChanged && request.CountryCode is not null)
            workFreeDaysAutomaticLoadScheduler.Schedule(TimeSpan.Zero);
        return Unit.Value;
    }
}
