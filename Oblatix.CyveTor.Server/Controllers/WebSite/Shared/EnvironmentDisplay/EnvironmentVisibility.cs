namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.EnvironmentDisplay;

/// <summary>
/// The visibility values of saved device settings.
/// </summary>
public static class EnvironmentVisibility
{
    public const string Visible = "Visible";
}
