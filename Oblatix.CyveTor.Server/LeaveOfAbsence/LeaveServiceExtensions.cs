/*
 * Two overloads that find leaves through LeaveService, either by a user's calendar year or by a
 * given query, and then hand the found leaves to the service's leave-list overload of
 * GetWithUserAsync to build display records.
 */
namespace Oblatix.CyveTor.Server.LeaveOfAbsence;

public static class LeaveServiceExtensions
{
    /// <summary>
    /// The user's leaves that overlap the calendar year, for display.
    /// </summary>
    public static async Task<LeaveWithUser[]> GetWithUserAsync(this LeaveService leaveService, int year, int userId, bool approvedOnly,
        CancellationToken cancellationToken = default)
    {
        // The query spans 1 January to 31 December inclusive (for 2024: 2024-01-01..2024-12-31),
        // limited to this one user, with approvedOnly as its OnlyApproved flag.
        var leaves = await leaveService
            .GetAsync(new LeaveQuery([userId], new DateOnly(year, 1, 1), new DateOnly(year, 12, 31), approvedOnly), cancellationToken)
            .ConfigureAwait(false);

        return await leaveService.GetWithUserAsync(leaves, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// The leaves the query finds, for display.
    /// </summary>
    public static async Task<LeaveWithUser[]> GetWithUserAsync(this LeaveService leaveService, LeaveQuery query, CancellationToken cancellationToken = default)
    {
        var leaves = await leaveService.GetAsync(query, cancellationToken).ConfigureAwait(false);

        return await leaveService.GetWithUserAsync(leaves, cancellationToken).ConfigureAwait(false);
    }
}
