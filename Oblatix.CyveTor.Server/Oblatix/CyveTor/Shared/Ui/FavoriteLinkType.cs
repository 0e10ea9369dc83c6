namespace Oblatix.CyveTor.Shared.Ui;

/// <summary>
/// What a favourite link in the menu opens.
/// </summary>
public enum FavoriteLinkType
{
    Page,
    Report,
}
