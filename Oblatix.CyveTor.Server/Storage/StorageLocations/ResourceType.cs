namespace Oblatix.CyveTor.Server.Storage.StorageLocations;

/// <summary>
/// The kinds of resource access is granted on, each with the provider of its names.
/// </summary>
public enum ResourceType
{
    Team,
}
