/*
 * Keeps teams that are linked to an external source in step with that source by copying its name
 * and member list into the team database. Both public methods take a per-team keyed lock, reload
 * the stored team and pass it to the private RefreshTeamAsync. That method asks the registry's
 * reader for the external team and saves only when something changed. An in-memory map of last
 * refresh times lets bulk refreshes skip recently refreshed teams, while single refreshes pass a
 * zero age.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AsyncHelpers;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Profiling;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.TimeProviders;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Teams.ExternalSources;

public class ExternalSourceTeamRefreshService
{
  private readonly IUserDatabase _userDatabase;
  private readonly TeamDatabase _teamDatabase;
  private readonly TeamSourceRegistry _teamSourceRegistry;

  /// <summary>
  /// Written only after a reader was found, so teams whose source has no reader are retried on
  /// every call.
  /// </summary>
  private readonly ConcurrentDictionary<int, DateTime> _lastRefreshUtcTimeByTeamId = new();
  private readonly AsyncLockWithKey _teamRefreshLock = new(true);

  public ExternalSourceTeamRefreshService(
    IUserDatabase userDatabase,
    TeamDatabase teamDatabase,
    TeamSourceRegistry teamSourceRegistry)
  {
    _userDatabase = userDatabase;
    _teamDatabase = teamDatabase;
    _teamSourceRegistry = teamSourceRegistry;
  }

  public async Task<Team?> RefreshTeamAsync(int teamId, CancellationToken cancellationToken) 
  {
    using var _ = Profiler.Task("ExternalSourceTeamRefreshService.RefreshTeamAsync");

    // Keyed by the team id string, this lock serializes refreshes of one team across both public
    // methods, so their read, update and save steps cannot interleave.
    using var __ = await _teamRefreshLock.LockAsync(teamId.ToString(), cancellationToken).ConfigureAwait(false);

    var team = await _teamDatabase.GetAsync(teamId, cancellationToken).ConfigureAwait(false);
    if (team == null) return team;
    
    var allUsers = await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false);
    
    return await RefreshTeamAsync(team, allUsers, TimeSpan.Zero, cancellationToken).ConfigureAwait(false);
  }
  
  public async IAsyncEnumerable<Team> RefreshAllTeamsAsync(TimeSpan minRefreshAge,
    [EnumeratorCancellation] CancellationToken cancellationToken)
  {
    using var _ = Profiler.Task("ExternalSourceTeamRefreshService.RefreshTeamAsync");

    var allTeams = await _teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);

    if (!allTeams.Any()) yield break;

    var allUsers = await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false);
    
    // Failures are collected rather than thrown, so one failing source does not stop the others.
    // They surface together only after every successful team has been yielded.
    var exceptions = new List<Exception>();
    
    
    foreach (var team in allTeams.Where(a => a.Source != null))
    {
      Team? updatedTeamToYield = null;
      
      try
      {
        using (await _teamRefreshLock.LockAsync(team.TeamId.ToString(), cancellationToken).ConfigureAwait(false))
        {  
          // Reloads inside the lock because the list from GetAllAsync may be stale by the time
          // this team is reached.
          var savedTeam = await _teamDatabase.GetAsync(team.TeamId, cancellationToken).ConfigureAwait(false);
          if (savedTeam != null)
          {
            updatedTeamToYield = await RefreshTeamAsync(savedTeam, allUsers, minRefreshAge, cancellationToken).ConfigureAwait(false);
          }
        }
      }
      catch (Exception ex)
      {
        exceptions.Add(ex);
      }
      
      if (updatedTeamToYield != null)
      {
        // Yields outside the lock, so the caller's handling of the team does not hold it.
        yield return updatedTeamToYield;
      }
    }

    if (exceptions.Any())
    {
      throw new AggregateException("Exceptions during team refresh:", exceptions);
    }
  }
  
  private async Task<Team> RefreshTeamAsync(Team team, ServerUser[] allUsers, TimeSpan minRefreshAge, CancellationToken cancellationToken)
  {
    using var _ = Profiler.Task();
    
    if (team.Source == null) return team;

    var now = Clock.DateTimeUtcNow();
    // With minRefreshAge of 5 minutes, a last refresh at 10:00 and now at 10:03, the gap is 3
    // minutes, so the stored team is returned unchanged.
    if (_lastRefreshUtcTimeByTeamId.TryGetValue(team.TeamId, out var lastRefreshUtc)
        && now - lastRefreshUtc < minRefreshAge)
    {
      return team;
    }

    var teamReader = _teamSourceRegistry.GetExternalSourceTeamReader(team.Source.Name);
    if (teamReader == null) return team;
    
    var externalTeam = await teamReader.GetAsync(team.Source.Details, allUsers, cancellationToken).ConfigureAwait(false);

    var updatedTeam = team;
    if (externalTeam != null)
    {
      updatedTeam = team.UpdateName(externalTeam.Name);

      // Compares user ids as sets, so a change of order alone does not replace the members.
      if (!externalTeam.UserIds.SetEquals(team.Members.Select(a => a.UserId)))
      {
        updatedTeam = updatedTeam.SetMembers(externalTeam.UserIds.Select(a => new TeamMember(a)));
      }

      if (updatedTeam != team)
      {
        updatedTeam = await _teamDatabase.SaveAsync(updatedTeam, cancellationToken).ConfigureAwait(false);
      }
    }
    
    // Also recorded when the reader returned null, so an empty answer counts as a refresh.
    _lastRefreshUtcTimeByTeamId[team.TeamId] = now;
    return updatedTeam;
  }
}
