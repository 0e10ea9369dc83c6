namespace Oblatix.CyveTor.Server.Resources;

/// <summary>
/// A desktop client's stopwatch state as it reports it; the server keeps it without reading it.
/// </summary>
public record StopwatchStateResource;
