namespace Oblatix.CyveTor.Shared.DocumentDb;

/// <summary>
/// A typed database that keeps its documents in a collection of the <see cref="DocumentDatabase"/>.
/// </summary>
public interface IDocumentDatabase;
