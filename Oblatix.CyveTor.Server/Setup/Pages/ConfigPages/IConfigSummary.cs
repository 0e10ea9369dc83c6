namespace Oblatix.CyveTor.Server.Setup.Pages.ConfigPages;

/// <summary>
/// One card of the overview page.
/// </summary>
public interface IConfigSummary
{
    Task<ConfigSummaryViewModel> GetViewModelAsync(CancellationToken cancellationToken = default);
}
