namespace Oblatix.CyveTor.Shared.CyveTorInstances;

/// <summary>
/// This server as an instance registered with the vendor's cloud. The registration is not in the
/// code, so no instance is known.
/// </summary>
public class CyveTorInstance
{
    public CyveTorInstanceSnapshot? TryGetSnapshot() => null;
}
