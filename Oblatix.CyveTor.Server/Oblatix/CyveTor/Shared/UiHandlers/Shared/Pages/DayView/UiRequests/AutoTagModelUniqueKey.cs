namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

/// <summary>
/// What makes rule sets the same: their tag combination and notes.
/// </summary>
public record AutoTagModelUniqueKey(string Name, string? Notes)
{
    public static AutoTagModelUniqueKey GetUniqueKeyFromReplace(ReplaceAutoTagModel model) => new(model.Name, model.Notes);
}
