/*
 * Collection, id, last save time in UTC, and the sequence of that save.
 */
namespace Oblatix.CyveTor.Shared.DocumentDb;

public record DocumentMetadata(string Collection, string Id, DateTime UpdatedUtcTime, RandomSequence Timestamp);
