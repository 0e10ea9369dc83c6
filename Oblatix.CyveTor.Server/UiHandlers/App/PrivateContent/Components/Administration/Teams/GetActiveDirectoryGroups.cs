/*
 * Serves UI lookups of directory domain names and of one domain's groups. Both handlers call
 * IActiveDirectoryApi synchronously and return name-sorted records in an already completed task.
 * Each group record carries the requested domain name alongside its name and SID.
 */
using Oblatix.CyveTor.Server.ActiveDirectory;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Teams;

public record GetActiveDirectoryDomainsResponse(string[] Domains);

public class GetActiveDirectoryDomainsRequestHandler(IActiveDirectoryApi activeDirectoryApi) 
    : IRequestHandler<GetActiveDirectoryDomainsRequest, GetActiveDirectoryDomainsResponse>
{
    public Task<GetActiveDirectoryDomainsResponse> Handle(GetActiveDirectoryDomainsRequest request, CancellationToken cancellationToken)
    {
        // Order() uses the default string comparer, so names sort culture-aware rather than by raw
        // ordinal, and duplicate names are kept.
        var domains = activeDirectoryApi.GetDomains().Select(a => a.Name).Order().ToArray();

        return Task.FromResult(new GetActiveDirectoryDomainsResponse(domains));
    }
}

[UiRequest]
public record GetActiveDirectoryGroupsRequest(string DomainName) : IRequest<GetActiveDirectoryGroupsResponse>;

public record GetActiveDirectoryGroupsResponse(ActiveDirectoryGroupModel[] Groups);

public record ActiveDirectoryGroupModel(string Name, string Sid, string DomainName);

public class GetActiveDirectoryGroupsRequestHandler(IActiveDirectoryApi activeDirectoryApi) 
    : IRequestHandler<GetActiveDirectoryGroupsRequest, GetActiveDirectoryGroupsResponse>
{
    public Task<GetActiveDirectoryGroupsResponse> Handle(GetActiveDirectoryGroupsRequest request, CancellationToken cancellationToken)
    {
        var domain = new ActiveDirectoryDomain(request.DomainName);
        
        // GetGroups is an iterator, so the API call inside it runs only here, when OrderBy and
        // ToArray enumerate it; any exception it throws surfaces at this line.
        var groups = GetGroups(domain).OrderBy(a => a.Name).ToArray();

        return Task.FromResult(new GetActiveDirectoryGroupsResponse(groups));
    }
    
    private IEnumerable<ActiveDirectoryGroupModel> GetGroups(ActiveDirectoryDomain domain)
    {
        var groups = activeDirectoryApi.GetGroups(domain.Name);

        foreach (var group in groups)
        {
            // The domain name comes from the request rather than from the API's group object, so
            // every returned group carries the same DomainName.
            yield return new ActiveDirectoryGroupModel(group.Name, group.Sid, domain.Name);
        }
    }
}
