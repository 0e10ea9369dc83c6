/*
 * Parameterized statements over the Documents table. Both selects order by id and return their
 * columns in the order DocumentDatabase reads them.
 */
namespace Oblatix.CyveTor.Shared.DocumentDb.Sql;

/// <summary>
/// The statements of the document table, which every provider runs as they are.
/// </summary>
public static class DocumentSql
{
    public const string SelectMetadata = "SELECT Id, UpdatedUtcTime, RandomSequence FROM Documents WHERE Collection = @collection ORDER BY Id";

    public const string Select = "SELECT Id, UpdatedUtcTime, RandomSequence, Content FROM Documents WHERE Collection = @collection ORDER BY Id";

    /// <summary>
    /// Changes at most one row, since (Collection, Id) is the primary key. Its row count decides
    /// whether the insert follows.
    /// </summary>
    public const string Update = "UPDATE Documents SET Content = @content, UpdatedUtcTime = @updatedUtcTime, RandomSequence = @randomSequence WHERE Collection = @collection AND Id = @id";

    public const string Insert = "INSERT INTO Documents (Collection, Id, Content, UpdatedUtcTime, RandomSequence) VALUES (@collection, @id, @content, @updatedUtcTime, @randomSequence)";

    public const string Delete = "DELETE FROM Documents WHERE Collection = @collection AND Id = @id";
}
