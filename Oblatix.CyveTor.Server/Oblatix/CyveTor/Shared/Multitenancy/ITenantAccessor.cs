using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Shared.Multitenancy;

public interface ITenantAccessor
{
    /// <summary>
    /// With multitenancy the tenant is the current user.
    /// </summary>
    ServerUser Tenant { get; }
}
