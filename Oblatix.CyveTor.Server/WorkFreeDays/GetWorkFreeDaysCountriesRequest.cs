/*
 * A UI request whose handler fetches the country list from the work-free days HTTP client on every
 * call, with no caching here, passing the cancellation token along.
 */
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.WorkFreeDays;

/// <summary>
/// The countries the holiday service has public holidays for.
/// </summary>
[UiRequest(UiRequestAccess.Private)]
public record GetWorkFreeDaysCountriesRequest : IRequest<WorkFreeDaysCountry[]>;

public class GetWorkFreeDaysCountriesRequestHandler(WorkFreeDaysHttpClient workFreeDaysHttpClient)
    : IRequestHandler<GetWorkFreeDaysCountriesRequest, WorkFreeDaysCountry[]>
{
    public Task<WorkFreeDaysCountry[]> Handle(GetWorkFreeDaysCountriesRequest request, CancellationToken cancellationToken)
        => workFreeDaysHttpClient.GetCountries(cancellationToken);
}
