/*
 * Declares the mediator request for a team's day work summary, comparing a current date range with
 * a previous one. It is answered by the response record below.
 */
using Oblatix.CyveTor.Shared.Ui;
using Oblatix.CyveTor.Shared.Mediator;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Dashboard;

/// <summary>
/// Only authorized callers may send this request. TeamId may be null. UserIds has no default, so
/// the caller must always supply it.
/// </summary>
[UiRequest(UiRequestAccess.Authorized)]
public record GetTeamDashboardDayWorkSummaryRequest(DateOnly CurrentPeriodFrom,
                                                    DateOnly CurrentPeriodTo,
                                                    DateOnly PreviousPeriodFrom,
                                                    DateOnly PreviousPeriodTo,
                                                    int? TeamId,
                                                    string[] UserIds) : IRequest<GetTeamDashboardDayWorkSummaryResponse>;
