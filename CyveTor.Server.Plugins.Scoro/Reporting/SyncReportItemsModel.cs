namespace CyveTor.Server.Plugins.Scoro.Reporting;

/// <summary>
/// A sync report's items with their headers; no headers for an unknown report.
/// </summary>
public record SyncReportItemsModel(SyncReportItemsTranslationsModel? Translations, SyncReportItemModel[] Items);
