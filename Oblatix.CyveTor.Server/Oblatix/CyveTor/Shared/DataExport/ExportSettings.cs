namespace Oblatix.CyveTor.Shared.DataExport;

/// <summary>
/// How exported files are written.
/// </summary>
public sealed record ExportSettings(string CsvDelimiter);
