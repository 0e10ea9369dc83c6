/*
 * Deletes one activity from a timeline for the day view. The timeline is first resolved through
 * the helper with edit-content access, and then handed to the activity service together with a
 * one-element id array. The mediator receives Unit because nothing is returned to the caller.
 */
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Oblatix.CyveTor.Server.Timelines;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.TimelineEntities;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.DayView.UiRequests;

public class DeleteActivityRequestHandler : IRequestHandler<DeleteActivityRequest, Unit>
{
    ActivityService _activityService;
    TimelineServiceHelper _timelineServiceHelper;
    public DeleteActivityRequestHandler(ActivityService activityService, TimelineServiceHelper timelineServiceHelper)
    {
        _activityService = activityService;
        _timelineServiceHelper = timelineServiceHelper;
    }


    public async Task<Unit> Handle(DeleteActivityRequest request, CancellationToken cancellationToken)
    {
        // The timeline is resolved by key with EditContent access before anything is deleted, so
        // the delete call works on the resolved timeline rather than on the raw key from the
        // request.
        var timeline = await _timelineServiceHelper.GetTimelineAsync(request.TimelineKey, TimelineAccessType.EditContent, cancellationToken: cancellationToken).ConfigureAwait(false);
        await _activityService.DeleteActivitiesAsync(timeline, new[] { request.ActivityId }, cancellationToken: cancellationToken);

        return Unit.Value;
    }
}
