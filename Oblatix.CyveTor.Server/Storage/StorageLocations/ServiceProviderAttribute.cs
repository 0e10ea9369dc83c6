namespace Oblatix.CyveTor.Server.Storage.StorageLocations;

/// <summary>
/// Marks the service that serves one resource type; it is registered keyed by that type.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class ServiceProviderAttribute(ResourceType resourceType) : Attribute
{
    public ResourceType ResourceType { get; } = resourceType;
}
