namespace Oblatix.CyveTor.Server.SharedReports;

/// <summary>
/// A report of tag combinations shared by a link with its hash.
/// </summary>
public sealed record SharedReport(int Id, string? Hash, string? Name, string[]? TagCombinations, int BillableFilterType);
