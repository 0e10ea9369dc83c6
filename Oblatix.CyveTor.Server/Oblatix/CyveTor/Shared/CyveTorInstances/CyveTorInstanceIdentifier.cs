/*
 * A kind of instance identifier paired with its string value.
 */
namespace Oblatix.CyveTor.Shared.CyveTorInstances;

public record CyveTorInstanceIdentifier(CyveTorInstanceIdentifierKind Kind, string Value);
