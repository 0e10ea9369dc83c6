/*
 * Lists one directory group's members for the UI. The handler passes the domain name and group SID
 * to IActiveDirectoryApi, keeps each user's name and SID, sorts by name and wraps the array in a
 * completed task.
 */
using Oblatix.CyveTor.Server.ActiveDirectory;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Teams;

[UiRequest]
public record GetActiveDirectoryUsersForGroupRequest(string DomainName, string GroupSid) : IRequest<GetActiveDirectoryUsersForGroupResponse>;

public record GetActiveDirectoryUsersForGroupResponse(ActiveDirectoryUserModel[] ActiveDirectoryUsers);

public record ActiveDirectoryUserModel(string Name, string Sid);

public class GetActiveDirectoryUsersForGroupRequestHandler(IActiveDirectoryApi activeDirectoryApi)
    : IRequestHandler<GetActiveDirectoryUsersForGroupRequest, GetActiveDirectoryUsersForGroupResponse>
{
    /// <summary>
    /// The group's users sorted by name; none for an unknown group.
    /// </summary>
    public Task<GetActiveDirectoryUsersForGroupResponse> Handle(GetActiveDirectoryUsersForGroupRequest request, CancellationToken cancellationToken)
    {
        // OrderBy is stable, so users who share a name stay in the API's order and differ only by
        // Sid; the cancellation token is never checked.
        var users = activeDirectoryApi.GetGroupUsers(request.DomainName, request.GroupSid)
            .Select(a => new ActiveDirectoryUserModel(a.Name, a.Sid)).OrderBy(a => a.Name).ToArray();

        return Task.FromResult(new GetActiveDirectoryUsersForGroupResponse(users));
    }
}
