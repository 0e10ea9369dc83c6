namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.EmailReports;

/// <summary>
/// Builds the e-mail report pages' models; registered by RegisterUiHandlers, no handler here calls it yet.
/// </summary>
public class EmailReportModelFactory
{
}
