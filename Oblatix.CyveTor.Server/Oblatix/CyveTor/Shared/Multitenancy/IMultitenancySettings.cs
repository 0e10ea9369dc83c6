namespace Oblatix.CyveTor.Shared.Multitenancy;

/// <summary>
/// With multitenancy each user is a tenant of its own and sees only its own data.
/// </summary>
public interface IMultitenancySettings
{
    bool Enabled { get; }
}
