/*
 * Stores JSON documents, keyed by collection and id, through SqlDatabase, using the fixed
 * statements in DocumentSql. Reads stream rows ordered by id. Writes serialize with
 * Newtonsoft.Json and stamp each row with a UTC time and a fresh RandomSequence.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Oblatix.CyveTor.Shared.Databases.Sql;
using Oblatix.CyveTor.Shared.DocumentDb.Sql;

namespace Oblatix.CyveTor.Shared.DocumentDb;

/// <summary>
/// JSON documents by collection and id in the core database's document table.
/// </summary>
public class DocumentDatabase(SqlDatabase database)
{
    public async IAsyncEnumerable<DocumentMetadata> GetMetadataAsync(string collection, DocumentQuery query, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        await foreach (var (metadata, _) in ReadAsync(collection, DocumentSql.SelectMetadata, cancellationToken).ConfigureAwait(false))
            yield return metadata;
    }

    public async IAsyncEnumerable<Document<T>> GetAsync<T>(string collection, DocumentQuery query, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        await foreach (var (metadata, content) in ReadAsync(collection, DocumentSql.Select, cancellationToken).ConfigureAwait(false))
            yield return new Document<T>(metadata, JsonConvert.DeserializeObject<T>(content!)!);
    }

    public async Task<RandomSequence> SaveAsync<T>(string collection, string id, T content, CancellationToken cancellationToken)
    {
        // A new RandomSequence is made for each save. It is stored in the row and returned, so the
        // caller holds the same value a later read reports.
        var timestamp = RandomSequence.New();
        (string, object?)[] parameters =
        [
            ("@collection", collection), ("@id", id), ("@content", JsonConvert.SerializeObject(content)),
            ("@updatedUtcTime", DateTime.UtcNow.ToString("O")), ("@randomSequence", timestamp.Value)
        ];
        // Update runs first, and the insert only when no row changed. Together they act as an
        // upsert built only from plain statements.
        if (await database.ExecuteAsync(DocumentSql.Update, cancellationToken, parameters).ConfigureAwait(false) == 0)
            await database.ExecuteAsync(DocumentSql.Insert, cancellationToken, parameters).ConfigureAwait(false);
        return timestamp;
    }

    public Task DeleteAsync(string collection, string id, CancellationToken cancellationToken)
        => database.ExecuteAsync(DocumentSql.Delete, cancellationToken, ("@collection", collection), ("@id", id));

    private async IAsyncEnumerable<(DocumentMetadata, string?)> ReadAsync(string collection, string sql, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // The connection, command and reader stay open until the caller finishes or abandons the
        // enumeration.
        await using var connection = await database.OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        await using var command = connection.CreateCommand(sql, ("@collection", collection));
        await using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
        {
            // Times are written in the round-trip O format, so parsing with RoundtripKind gives
            // them back as UTC.
            var updatedUtcTime = DateTime.Parse(reader.GetString(1), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            // Columns 0 to 2 are id, time and sequence in both selects. Only Select has a fourth
            // column, so metadata reads give null content.
            yield return (new DocumentMetadata(collection, reader.GetString(0), updatedUtcTime, new RandomSequence(reader.GetString(2))),
                reader.FieldCount > 3 ? reader.GetString(3) : null);
        }
    }
}
