namespace Oblatix.CyveTor.Server.Screenshots;

/// <summary>
/// A screenshot kept by the server, by the environment it was taken on.
/// </summary>
public sealed record ScreenshotDocument(string EnvironmentId);
