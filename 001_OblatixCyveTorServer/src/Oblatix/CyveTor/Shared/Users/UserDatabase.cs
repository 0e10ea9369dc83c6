using Oblatix.CyveTor.Shared.DocumentDb;

namespace Oblatix.CyveTor.Shared.Users;

/// <summary>
/// The users, one document each by user id.
/// </summary>
public class UserDatabase(DocumentDatabase documentDatabase) : IUserDatabase, IDocumentDatabase
{
    private const string Collection = "Users";

    public async Task<ServerUser[]> GetAsync(UserDatabaseQuery query, CancellationToken cancellationToken)
    {
        var users = new List<ServerUser>();
        await foreach (var document in documentDatabase.GetAsync<ServerUser>(Collection, DocumentQuery.All, cancellationToken).ConfigureAwait(false))
            if (query.UserIds is null || query.UserIds.Contains(document.Content.UserId))
                users.Add(document.Content);
        return users.ToArray();
    }
}
