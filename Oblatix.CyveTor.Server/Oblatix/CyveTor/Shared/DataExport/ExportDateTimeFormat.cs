namespace Oblatix.CyveTor.Shared.DataExport;

/// <summary>
/// How exported dates are written: in the display language's form or as ISO 8601.
/// </summary>
public enum ExportDateTimeFormat
{
    Local,
    Iso8601,
}
