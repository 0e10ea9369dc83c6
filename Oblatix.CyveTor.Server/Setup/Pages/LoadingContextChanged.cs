namespace Oblatix.CyveTor.Server.Setup.Pages;

/// <summary>
/// The text the pages show while a long step runs.
/// </summary>
public record LoadingContextChanged(string? LoadingText);
