/*
 * Stores teams in the "Teams" collection, one document per team id. Reads load every document and
 * sort by id, and a single lookup filters that list. Saves are serialized by an async lock: a new
 * team (id 0) gets the next id, the document is written, and TeamSaved is published to
 * subscribers.
 */
using System.Reactive.Subjects;
using Oblatix.CyveTor.Shared.AsyncHelpers;
using Oblatix.CyveTor.Shared.DocumentDb;

namespace Oblatix.CyveTor.Shared.Teams;

/// <summary>
/// The teams, one document each by team id; each save is published to the observers.
/// </summary>
public class TeamDatabase(DocumentDatabase documentDatabase) : IDocumentDatabase, IObservable<TeamSaved>
{
    private const string Collection = "Teams";
    /// <summary>
    /// Makes the id choice and the write in SaveAsync happen as one step.
    /// </summary>
    private readonly AsyncLock _saveLock = new();
    /// <summary>
    /// Observers are called synchronously from inside SaveAsync, while the save lock is held.
    /// </summary>
    private readonly Subject<TeamSaved> _teamSaved = new();

    public async Task<Team[]> GetAllAsync(CancellationToken cancellationToken)
    {
        var teams = new List<Team>();
        await foreach (var document in documentDatabase.GetAsync<Team>(Collection, DocumentQuery.All, cancellationToken).ConfigureAwait(false))
            teams.Add(document.Content);
        return teams.OrderBy(a => a.TeamId).ToArray();
    }

    public async Task<Team?> GetAsync(int teamId, CancellationToken cancellationToken)
        => (await GetAllAsync(cancellationToken).ConfigureAwait(false)).SingleOrDefault(a => a.TeamId == teamId);

    public async Task<Team> SaveAsync(Team team, CancellationToken cancellationToken)
    {
        using var _ = await _saveLock.LockAsync(cancellationToken).ConfigureAwait(false);
        // Id 0 marks a new team, which gets the highest id plus one: ids 1, 2 and 5 give 6, and an
        // empty collection gives 1.
        if (team.TeamId == 0)
            team = team with { TeamId = (await GetAllAsync(cancellationToken).ConfigureAwait(false)).Select(a => a.TeamId).DefaultIfEmpty().Max() + 1 };
        // The document id is the team id as text, so saving an existing team replaces its
        // document.
        await documentDatabase.SaveAsync(Collection, team.TeamId.ToString(), team, cancellationToken).ConfigureAwait(false);
        // Published only after the write has finished.
        _teamSaved.OnNext(new TeamSaved(team));
        return team;
    }

    public IDisposable Subscribe(IObserver<TeamSaved> observer) => _teamSaved.Subscribe(observer);
}
