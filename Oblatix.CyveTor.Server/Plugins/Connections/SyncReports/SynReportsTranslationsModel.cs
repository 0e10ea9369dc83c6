/*
 * Holds the translated column headings of a plug-in synchronisation report.
 */
namespace Oblatix.CyveTor.Server.Plugins.Connections.SyncReports;

public record SynReportsTranslationsModel(string SyncStartTimeUtcText, string SyncEndTimeUtcText, string SyncDurationText,
    string SyncNumberOfTagsText, string NumberOfErrorsText);
