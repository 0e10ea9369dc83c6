namespace Oblatix.CyveTor.Server.Plugins.Connections.SyncReports;

/// <summary>
/// A plug-in's sync runs with the column headers; no headers when there are none.
/// </summary>
public record SyncReportsModel(SynReportsTranslationsModel? Translations, SyncReportModel[] Reports);
