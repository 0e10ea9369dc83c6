namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Productivity.UiRequests;

/// <summary>
/// Reads the source data of the productivity report requests; registered by RegisterUiHandlers, no handler here calls it yet.
/// </summary>
public class ProductivityRequestSourceDataReader
{
}
