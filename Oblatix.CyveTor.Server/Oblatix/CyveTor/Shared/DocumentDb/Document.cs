/*
 * A stored document's metadata together with its deserialized content.
 */
namespace Oblatix.CyveTor.Shared.DocumentDb;

public record Document<T>(DocumentMetadata Metadata, T Content);
