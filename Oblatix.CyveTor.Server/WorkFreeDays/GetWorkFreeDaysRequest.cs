/*
 * Reads the work-free days settings from one snapshot of the global app settings, so the country,
 * the manual years and the days all come from the same state, and answers synchronously through
 * Task.FromResult.
 */
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.WorkFreeDays;

/// <summary>
/// The work-free days by date, the country they are loaded for and the years entered by hand.
/// </summary>
[UiRequest(UiRequestAccess.Private)]
public record GetWorkFreeDaysRequest : IRequest<GetWorkFreeDaysResponse>;

public record GetWorkFreeDaysResponse(string? CountryCode, int[]? ManualEntryYears, WorkDayWithName[] Days);

public class GetWorkFreeDaysRequestHandler(GlobalAppSettings globalAppSettings) : IRequestHandler<GetWorkFreeDaysRequest, GetWorkFreeDaysResponse>
{
    public Task<GetWorkFreeDaysResponse> Handle(GetWorkFreeDaysRequest request, CancellationToken cancellationToken)
    {
        var snapshot = globalAppSettings.GetSnapshot();
        // The first two values may be null. The days are taken from the dictionary's values and
        // sorted by date, because the dictionary gives them in no defined order.
        return Task.FromResult(new GetWorkFreeDaysResponse(snapshot.GetWorkFreeDaysCountryCode(), snapshot.GetWorkFreeDaysManualEntryYears(),
            snapshot.GetWorkFreeDays().Values.OrderBy(a => a.Date).ToArray()));
    }
}
