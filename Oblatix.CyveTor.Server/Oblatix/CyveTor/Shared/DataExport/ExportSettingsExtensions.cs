using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Shared.DataExport;

public static class ExportSettingsExtensions
{
    /// <summary>
    /// "export.csvDelimiter", a comma by default.
    /// </summary>
    public static string GetExportCsvDelimiter(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<string>("export.csvDelimiter") ?? ",";

    /// <summary>
    /// "export.dateTimeFormat", the display language's form by default.
    /// </summary>
    public static ExportDateTimeFormat GetExportDateTimeFormat(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.Get<ExportDateTimeFormat?>("export.dateTimeFormat") ?? ExportDateTimeFormat.Local;

    public static ExportSettings GetExportSettings(this IGlobalAppSettingsSnapshot snapshot) => new(snapshot.GetExportCsvDelimiter());
}
