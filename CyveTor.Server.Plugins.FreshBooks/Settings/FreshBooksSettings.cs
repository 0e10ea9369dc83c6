namespace CyveTor.Server.Plugins.FreshBooks.Settings;

/// <summary>
/// Whether each project's tags start with its client's name.
/// </summary>
public record FreshBooksSettings(bool ShowClientName);
