/*
 * Turns leave changes into in-app info notifications. Each public method picks the recipients and
 * a message key, and SendAsync fills the user name, dates and approver notes into the key's
 * placeholders. Recipients exclude whoever made the change, and nothing is looked up or sent when
 * no one is left.
 */
using Oblatix.CyveTor.Server.Notifications;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.LeaveOfAbsence.LeaveRequests;

/// <summary>
/// Tells the people a leave change concerns, with a notification each: a new or changed leave
/// goes to its user and its approver, save the one who made the change; a request to delete goes
/// to the approver; the approver's decisions go to the leave's user.
/// </summary>
public class LeaveNotificationSender(NotificationService notificationService, IUserDatabase userDatabase)
{
    public Task SendLeaveCreatedNotificationsAsync(Leave leave, int currentUserId, CancellationToken cancellationToken)
        => SendAsync(leave, UserAndApproverExcept(leave, currentUserId), "leave.createdNotification", null, cancellationToken);

    public Task SendLeaveUpdatedNotificationsAsync(Leave leaveBefore, Leave leaveAfter, int currentUserId, CancellationToken cancellationToken)
        => SendAsync(leaveAfter, UserAndApproverExcept(leaveAfter, currentUserId), "leave.updatedNotification", null, cancellationToken);

    public Task SendLeaveDeleteRequestedNotificationsAsync(Leave leave, CancellationToken cancellationToken)
        => SendAsync(leave, leave.ApproverId is { } approverId ? [approverId] : [], "leave.deleteRequestedNotification", null, cancellationToken);

    public Task SendLeaveApprovedNotificationsAsync(Leave leave, CancellationToken cancellationToken)
        => SendAsync(leave, [leave.UserId], "leave.approvedNotification", null, cancellationToken);

    public Task SendLeaveDeclinedNotificationsAsync(Leave leave, string? approverNotes, CancellationToken cancellationToken)
        => SendAsync(leave, [leave.UserId], "leave.declinedNotification", approverNotes, cancellationToken);

    public Task SendLeaveDeleteDeniedNotificationsAsync(Leave leave, string? approverNotes, CancellationToken cancellationToken)
        => SendAsync(leave, [leave.UserId], "leave.deleteDeniedNotification", approverNotes, cancellationToken);

    public Task SendLeaveDeleteApprovedNotificationsAsync(Leave leave, CancellationToken cancellationToken)
        => SendAsync(leave, [leave.UserId], "leave.deleteApprovedNotification", null, cancellationToken);

    /// <summary>
    /// Returns the leave user and the approver, minus the acting user and without duplicates; a
    /// missing approver becomes the acting user so that it drops out. For user 5 with approver 9,
    /// user 5 acting gives [9] and approver 9 acting gives [5]. For user 5 with no approver, user 5
    /// acting gives [].
    /// </summary>
    private static int[] UserAndApproverExcept(Leave leave, int currentUserId)
        => new[] { leave.UserId, leave.ApproverId ?? currentUserId }.Where(a => a != currentUserId).Distinct().ToArray();

    private async Task SendAsync(Leave leave, int[] userIds, string messageLocalizationKey, string? approverNotes, CancellationToken cancellationToken)
    {
        // Returning early skips the user lookup when nobody is to be told.
        if (userIds.Length == 0)
            return;

        var leaveUser = await userDatabase.GetUserAsync(leave.UserId, cancellationToken).ConfigureAwait(false);
        // Dates use the round-trip format, which is yyyy-MM-dd for DateOnly; an unknown leave user
        // gives an empty name.
        var keyValues = new Dictionary<string, string>
        {
            ["[user]"] = leaveUser?.DisplayName ?? "",
            ["[from]"] = leave.From.ToString("O"),
            ["[to]"] = leave.To.ToString("O"),
            ["[notes]"] = approverNotes ?? ""
        };
        // Sends one notification per recipient, awaited in turn, and all of them share the same
        // placeholder values.
        foreach (var userId in userIds)
            await notificationService.CreateAsync(
                    new CreateNotification(userId, null, NotificationType.Info, null, messageLocalizationKey, keyValues),
                    cancellationToken)
                .ConfigureAwait(false);
    }
}
