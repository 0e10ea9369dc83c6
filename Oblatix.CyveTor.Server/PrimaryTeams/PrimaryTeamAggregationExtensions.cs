/*
 * Groups items by their user's primary team and drops items with no team that can be resolved. The
 * user-based overload looks the team up in the dictionary, then hands off to the delegate-based
 * overload, which does the grouping.
 */
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Users;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Oblatix.CyveTor.Server.PrimaryTeams;

public static class PrimaryTeamAggregationExtensions
{
    public static IEnumerable<IGrouping<Team, T>> GroupByPrimaryTeam<T>(
        this IEnumerable<T> source,
        Func<T, ServerUser> getUser,
        IReadOnlyDictionary<int, Team> teamById
    )
    {
        return source.GroupByPrimaryTeam(a =>
        {
            var user = getUser(a);
            // A null user, a null PrimaryTeamId or an id absent from teamById all give null, so
            // the item is dropped.
            return user is not null && user.PrimaryTeamId is not null
                ? teamById.GetValueOrDefault(user.PrimaryTeamId.Value)
                : null;
        });
    }

    public static IEnumerable<IGrouping<Team, T>> GroupByPrimaryTeam<T>(
        this IEnumerable<T> source,
        Func<T, Team?> getPrimaryTeam
    )
    {
        return source.Select(a => new { Item = a, Team = getPrimaryTeam(a) })
            .Where(a => a.Team is not null)
            .GroupBy(a => a.Team!, a => a.Item);
    }
}
