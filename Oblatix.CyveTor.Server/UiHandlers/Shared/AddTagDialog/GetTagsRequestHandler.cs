/*
 * Builds the tag list for the add-tag dialog. It checks that the caller may edit tags for the
 * requested user, loads that user's server tag timeline, and waits for the activity report to
 * catch up with the timeline's last change. It then passes the approved tag combinations, and
 * external-source tags if requested, to the recent-tags reader, which produces the response. A
 * user with no tag timeline gets an empty response.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Personal.DayView;
using Oblatix.CyveTor.Server.Plugins.TagSources;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.ServerTagging;
using Oblatix.CyveTor.Server.ServerTagging.Validation;
using Oblatix.CyveTor.Server.TagCombinationLists;
using Oblatix.CyveTor.Server.UiHandlers;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Reporting;
using Oblatix.CyveTor.Shared.Tags.Validation;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.AddTagDialog;
using System.Linq;

namespace Oblatix.CyveTor.Server.UiHandlers.Shared.AddTagDialog;

public class GetTagsRequestHandler :
  IRequestHandler<GetTagsRequest, GetTagsResponse>
{
  private readonly ReportService _reportService;
  private readonly IUserAccessor _userAccessor;
  private readonly ServerTagTimelineService _serverTagTimelineService;
  private readonly ApprovedTagsService _approvedTagsService;
  private readonly TagCombinationListService _tagCombinationListService;
  private readonly TagEditingUserHelper _tagEditingUserHelper;
  private readonly TagSourceService _tagSourceService;
  private readonly RecentTagsReader _recentTagsReader;

  public GetTagsRequestHandler(ReportService reportService, IUserAccessor userAccessor, ServerTagTimelineService serverTagTimelineService, ApprovedTagsService approvedTagsService, TagCombinationListService tagCombinationListService, TagEditingUserHelper tagEditingUserHelper, TagSourceService tagSourceService, RecentTagsReader recentTagsReader)
  {
    _reportService = reportService;
    _userAccessor = userAccessor;
    _serverTagTimelineService = serverTagTimelineService;
    _approvedTagsService = approvedTagsService;
    _tagCombinationListService = tagCombinationListService;
    _tagEditingUserHelper = tagEditingUserHelper;
    _tagSourceService = tagSourceService;
    _recentTagsReader = recentTagsReader;
  }


  public async Task<GetTagsResponse> Handle(
    GetTagsRequest request,
    CancellationToken cancellationToken)
  {
    // The editing check runs before anything is loaded, so no timeline or tags are read for a user
    // it rejects.
    await _tagEditingUserHelper.AssertUserForTagEditingAsync(request.UserId, cancellationToken);

    // A null UserId means the current user.
    var tagTimeline = await _serverTagTimelineService.GetServerTagTimelineAsync(request.UserId ?? _userAccessor.User.UserId, cancellationToken);

    if (tagTimeline == null)
      return GetTagsResponse.Empty;

    // Waiting first lets the recent tags reflect edits that the report has not yet processed.
    await WaitForReportAsync(cancellationToken, tagTimeline);

    // ConfigureAwait(false) lets the rest of the handler continue without returning to the
    // captured context.
    var approvedTagsContainer = await GetApprovedTagsContainerAsync(request.UserId, cancellationToken).ConfigureAwait(false);

    // External sources are queried only when the request asks for them; otherwise an empty array
    // is passed on.
    var externalSourceTags = request.IncludeExternalSources ? await GetExternalSourceTagsAsync(cancellationToken).ConfigureAwait(false) : [];

    return await _recentTagsReader.GetAsync(
      tagTimeline.PublishKey,
      approvedTagsContainer,
      externalSourceTags,
      cancellationToken);
  }

  private async Task WaitForReportAsync(CancellationToken cancellationToken, Timeline tagTimeline)
  {
    // A timeline with no recorded change gives a null sequence, and the wait is skipped.
    var lastUpdatedSequence = tagTimeline.GetLastChangeId()?.Sequence;

    if (lastUpdatedSequence != null)
    {
      // Passes the timeline's key, its last change sequence and a five-second span to the report
      // service for the "Activity" report.
      await _reportService.WaitForReportAsync(
        "Activity",
        tagTimeline.PublishKey,
        lastUpdatedSequence.Value,
        TimeSpan.FromSeconds(5), cancellationToken);
    }
  }

  private async Task<RecentTag[]> GetExternalSourceTagsAsync(CancellationToken cancellationToken)
  {
    // The async sequence is read fully into an array before conversion.
    var tagCombinations = await _tagSourceService.GetTagCombinationsAsync(cancellationToken).ToArrayAsync(cancellationToken);

    // Each external combination becomes one RecentTag built from its tags and notes.
    return tagCombinations.Select(m => RecentTag.Create(m.Tags.ToArray(), m.Notes)).ToArray();
  }

  private async Task<ApprovedTagsContainer> GetApprovedTagsContainerAsync(int? userId, CancellationToken cancellationToken)
  {
    // The user lookup gets CancellationToken.None, so only the later combination fetch observes
    // the request's cancellation.
    var user = await _tagEditingUserHelper.GetUserForTagEditingAsync(userId, CancellationToken.None);
    var tagCombinations = await _tagCombinationListService.GetUserTagCombinationsAsync(user.UserId, user.Username, cancellationToken);

    return _approvedTagsService.GetApprovedTagsContainer(tagCombinations);
  }
}
