namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Categories.UiRequests;

/// <summary>
/// A category's share (percent) and time as text.
/// </summary>
public sealed record CategoriesDonutChartValue(string Name, string Color, decimal Percent, string Time);
