namespace Oblatix.CyveTor.Server.Storage.StorageLocations;

/// <summary>
/// The display names of resources of one type, by resource id.
/// </summary>
public interface IResourceNameProvider
{
    Task<Dictionary<string, string>> GetResourceNamesAsync(IEnumerable<string> resourceIds, CancellationToken cancellationToken);
}
