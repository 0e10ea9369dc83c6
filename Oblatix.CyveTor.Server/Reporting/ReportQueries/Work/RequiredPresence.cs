namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;

/// <summary>
/// The times of day a user must be at work; null when not required.
/// </summary>
public sealed record RequiredPresence(TimeSpan? From, TimeSpan? To)
{
    public int? FromTotalSeconds => (int?)From?.TotalSeconds;

    public int? ToTotalSeconds => (int?)To?.TotalSeconds;
}
