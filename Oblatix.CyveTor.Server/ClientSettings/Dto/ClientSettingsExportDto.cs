/*
 * Export section holding only the date-time format used for exports.
 */
using Oblatix.CyveTor.Shared.DataExport;

namespace Oblatix.CyveTor.Server.ClientSettings.Dto
{
    public class ClientSettingsExportDto
    {
        public ExportDateTimeFormat? DateTimeFormat { get; set; }
    }
}
