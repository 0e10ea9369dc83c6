namespace CyveTor.Server.Plugins.FreshBooks.Sync.Update;

/// <summary>
/// An update sent to FreshBooks, with its error if it failed.
/// </summary>
public record FreshBooksUpdateReport(FreshBooksUpdate Update, Exception? Exception, DateTime SyncUtcTime);
