namespace CyveTor.Server.Plugins.FreshBooks.Reporting;

/// <summary>
/// A sync report's items with the column headers; no headers for an unknown report.
/// </summary>
public record SyncReportItemsModel(SyncReportItemsTranslationsModel? Translations, SyncReportItemModel[] Items);
