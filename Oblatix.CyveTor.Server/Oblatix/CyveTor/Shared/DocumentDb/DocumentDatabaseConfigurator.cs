namespace Oblatix.CyveTor.Shared.DocumentDb;

/// <summary>
/// Creates the typed document databases once the schema is there, so none is made before the
/// database is initialised.
/// </summary>
public class DocumentDatabaseConfigurator(IEnumerable<IDocumentDatabase> documentDatabases)
{
    private IDocumentDatabase[]? _configured;

    public void EnsureConfigured() => _configured ??= documentDatabases.ToArray();
}
