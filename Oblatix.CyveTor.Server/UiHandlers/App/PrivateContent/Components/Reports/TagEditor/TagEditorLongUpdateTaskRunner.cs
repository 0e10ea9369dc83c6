/*
 * Runs a tag editor update for one or more users in the background, with an in-progress
 * notification for the current user. Inside the task, it resolves the users from the request's
 * user or team. For each user it reads the server tag timeline's publish key and looks up a group
 * or group list id by the request's common id. It then calls the caller's update delegate with
 * that user and id. Users without a publish key or matching id are skipped, and the cancellation
 * token is passed to every call.
 */
namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.TagEditor;

public class TagEditorLongUpdateTaskRunner
{
    private readonly Oblatix.CyveTor.Server.ServerTagging.ServerTagTimelineService _serverTagTimelineService;
    private readonly Oblatix.CyveTor.Server.Notifications.LongRunningTaskRunner _longRunningTaskRunner;
    private readonly Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Timelines.TagEditorService _tagEditorService;
    private readonly Oblatix.CyveTor.Shared.Reporting.ActivityReport.IActivityReportDatabase _database;
    private readonly Oblatix.CyveTor.Server.Security.IUserAccessor _userAccessor;

    public TagEditorLongUpdateTaskRunner(Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.Timelines.TagEditorService tagEditorService, Oblatix.CyveTor.Server.ServerTagging.ServerTagTimelineService serverTagTimelineService, Oblatix.CyveTor.Shared.Reporting.ActivityReport.IActivityReportDatabase database, Oblatix.CyveTor.Server.Security.IUserAccessor userAccessor, Oblatix.CyveTor.Server.Notifications.LongRunningTaskRunner longRunningTaskRunner)
    {
        _tagEditorService = tagEditorService;
        _serverTagTimelineService = serverTagTimelineService;
        _database = database;
        _userAccessor = userAccessor;
        _longRunningTaskRunner = longRunningTaskRunner;
    }

    /// <summary>
    /// Returns as soon as the task is handed to the runner; the update delegate runs later, inside
    /// that task.
    /// </summary>
    public void StartAndForget(TagEditorUpdateType updateType, Oblatix.CyveTor.Server.Reporting.Client.ITagEditorUpdateRequest request, string longRunningTaskKey, string longRunningTaskCancelKey, string longRunningTaskContentTranslationKey, string longRunningTaskErrorContentTranslationKey, TagEditorUpdateDelegate updateAsync)
    {
        _longRunningTaskRunner.StartAndForget(
            Oblatix.CyveTor.Server.Notifications.CreateNotification.UserInProgress(_userAccessor.User.UserId, longRunningTaskKey, null, longRunningTaskCancelKey, longRunningTaskContentTranslationKey, longRunningTaskErrorContentTranslationKey),
            async cancellationToken =>
            {
                var userIds = await _tagEditorService.GetUserIdsForTagEditingAsync(request.UserId, request.TeamId, cancellationToken)
                    .ConfigureAwait(false);

                // Users are handled one after another, each awaited in full before the next
                // starts.
                foreach (var userId in userIds)
                {
                    var timeline = await _serverTagTimelineService.GetServerTagTimelineAsync(userId, cancellationToken).ConfigureAwait(false);
                    var publishKey = timeline?.PublishKey;

                    if (publishKey == null)
                    {
                        // A user without a server tag timeline or publish key has nothing to
                        // update and is skipped.
                        continue;
                    }

                    // The update type picks which lookup turns the common id into an id; any other
                    // value throws inside the task and stops the remaining users from being
                    // processed.
                    int? groupId = updateType switch
                    {
                        TagEditorUpdateType.Group => await _database.EntityReportDatabase.GetGroupIdAsync(publishKey, request.CommonId, cancellationToken).ConfigureAwait(false),
                        TagEditorUpdateType.GroupList => await _database.EntityReportDatabase.GetGroupListIdAsync(publishKey, request.CommonId, cancellationToken).ConfigureAwait(false),
                        _ => throw new ArgumentOutOfRangeException(nameof(updateType), updateType, null),
                    };

                    if (groupId == null)
                    {
                        // A missing group or group list for this user's timeline means there is
                        // nothing to update for them.
                        continue;
                    }

                    await updateAsync(userId, groupId.Value, cancellationToken).ConfigureAwait(false);
                }
            }
        );
    }

    /// <summary>
    /// Work done per user: receives the user id, the resolved group or group list id, and the
    /// task's cancellation token.
    /// </summary>
    public delegate Task TagEditorUpdateDelegate(int userId, int groupId, CancellationToken cancellationToken);
}
