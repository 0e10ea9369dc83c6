namespace Oblatix.CyveTor.Shared.DataExport.File;

/// <summary>
/// The kind of file a table is exported to.
/// </summary>
public enum ExportType
{
    Csv,
}
