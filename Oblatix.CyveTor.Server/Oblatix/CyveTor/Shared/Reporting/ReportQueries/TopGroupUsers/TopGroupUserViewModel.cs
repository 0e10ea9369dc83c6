namespace Oblatix.CyveTor.Shared.Reporting.ReportQueries.TopGroupUsers;

/// <summary>
/// A person's hours on a group.
/// </summary>
public sealed record TopGroupUserViewModel(string Id, string Name, double TotalHours);
