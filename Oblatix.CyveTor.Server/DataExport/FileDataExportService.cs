using System.Globalization;
using System.Text;
using Microsoft.AspNetCore.Mvc;
using Oblatix.CyveTor.Shared.DataExport;
using Oblatix.CyveTor.Shared.DataExport.File;

namespace Oblatix.CyveTor.Server.DataExport;

/// <summary>
/// Writes a table's rows to a file to download.
/// </summary>
public class FileDataExportService
{
    /// <summary>
    /// A CSV file (UTF-8): the cells joined by the delimiter, quoted where they hold it, a quote or
    /// a line break.
    /// </summary>
    public async Task<FileStreamResult> GetExportFileAsync(IAsyncEnumerable<object[]> rows, ExportType exportType, ExportSettings settings, CancellationToken cancellationToken)
    {
        var text = new StringBuilder();
        await foreach (var row in rows.WithCancellation(cancellationToken).ConfigureAwait(false))
            text.Append(string.Join(settings.CsvDelimiter, row.Select(a => Quote(Convert.ToString(a, CultureInfo.InvariantCulture) ?? "", settings.CsvDelimiter)))).Append("\r\n");
        return new FileStreamResult(new MemoryStream(Encoding.UTF8.GetBytes(text.ToString())), "text/csv") { FileDownloadName = "export.csv" };
    }

    private static string Quote(string value, string delimiter)
        => value.Contains(delimiter) || value.Contains('"') || value.Contains('\n') || value.Contains('\r') ? "\"" + value.Replace("\"", "\"\"") + "\"" : value;
}
