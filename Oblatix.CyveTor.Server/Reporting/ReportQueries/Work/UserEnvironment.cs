namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;

/// <summary>
/// A user on one device (environment).
/// </summary>
public sealed record UserEnvironment(int UserId, string? EnvironmentId);
