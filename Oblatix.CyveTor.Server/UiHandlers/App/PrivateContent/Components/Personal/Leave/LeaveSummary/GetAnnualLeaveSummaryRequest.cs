using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Leave.Models;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.Leave.LeaveSummary;

/// <summary>
/// The leave summary of the users whose leave the current user may edit, for a year (0: this year).
/// </summary>
[UiRequest(UiRequestAccess.Private)]
public record GetAnnualLeaveSummaryRequest(int Year) : IRequest<GetAnnualLeaveSummaryResponse>;

public record GetAnnualLeaveSummaryResponse(AnnualLeaveSummaryItemModel[] Items);
