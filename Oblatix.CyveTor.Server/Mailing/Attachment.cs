namespace Oblatix.CyveTor.Server.Mailing;

/// <summary>
/// A file of a mail, by its path on disk; Name is the file name the recipient sees (the file's own
/// name when null), IsInline for one the content shows by its ContentId.
/// </summary>
public sealed record Attachment(string ContentId, string FileName, string ContentType, string? Name, bool IsInline);
