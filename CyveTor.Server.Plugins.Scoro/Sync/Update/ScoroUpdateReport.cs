namespace CyveTor.Server.Plugins.Scoro.Sync.Update;

/// <summary>
/// An update as made, with the error if Scoro refused it.
/// </summary>
public record ScoroUpdateReport(ScoroUpdate Update, Exception? Exception, DateTime SyncUtcTime);
