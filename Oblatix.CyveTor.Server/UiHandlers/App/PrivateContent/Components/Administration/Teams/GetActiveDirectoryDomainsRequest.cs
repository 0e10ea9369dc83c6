/*
 * Declares the parameterless UI request for Active Directory domains, answered with a
 * GetActiveDirectoryDomainsResponse.
 */
using Oblatix.CyveTor.Server.Teams.ExternalSources.ActiveDirectory;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Teams;

[UiRequest(UiRequestAccess.PrimaryAndAdditionalWebSite)]
public record GetActiveDirectoryDomainsRequest : IRequest<GetActiveDirectoryDomainsResponse>;
