using Oblatix.CyveTor.Server.ActiveDirectory;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Teams;

/// <summary>
/// Users are identified by group SID rather than name, because the SID is what the groups response
/// hands back to the caller.
/// </summary>
[UiRequest]
public record GetActiveDirectoryUsersForGroupRequest(string DomainName, string GroupSid) : IRequest<GetActiveDirectoryUsersForGroupResponse>;

public record GetActiveDirectoryUsersForGroupResponse(ActiveDirectoryUserModel[] ActiveDirectoryUsers);

public record ActiveDirectoryUserModel(string Name, string Sid);
