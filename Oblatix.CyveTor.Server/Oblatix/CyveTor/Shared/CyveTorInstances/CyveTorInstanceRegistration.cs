/*
 * Whether an instance is registered, held as a one-value record.
 */
namespace Oblatix.CyveTor.Shared.CyveTorInstances;

public record CyveTorInstanceRegistration(bool IsRegistered);
