namespace CyveTor.Server.Plugins.FreshBooks.DataAccess.Models;

/// <summary>
/// A FreshBooks user as the sync reports show it: the identity id and email.
/// </summary>
public record FreshBooksReportUser(int UserId, string Email);
