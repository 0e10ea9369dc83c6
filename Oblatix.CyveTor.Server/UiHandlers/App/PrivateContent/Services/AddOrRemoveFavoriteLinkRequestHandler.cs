/*
 * Adds or removes a link in the "favoriteLinks" setting through a settings updater, which is
 * committed and then disposed.
 */
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Services;

public record FavoriteLink(string Url, FavoriteLinkType Type);

/// <summary>
/// Keeps the user's favourite links in its own settings ("favoriteLinks"); a link added twice is
/// kept once.
/// </summary>
public class AddOrRemoveFavoriteLinkRequestHandler(GlobalAppSettings appSettings) : IRequestHandler<AddOrRemoveFavoriteLinkRequest, Unit>
{
    public async Task<Unit> Handle(AddOrRemoveFavoriteLinkRequest request, CancellationToken cancellationToken)
    {
        using var updater = await appSettings.GetUpdaterAsync(cancellationToken).ConfigureAwait(false);
        var link = new FavoriteLink(request.Url, request.Type);
        // Record equality compares Url and Type. Because the link is removed before any append, it
        // is kept only once, and re-adding it moves it to the end.
        var links = (updater.Get<FavoriteLink[]>("favoriteLinks") ?? []).Where(l => l != link);
        updater.Update("favoriteLinks", request.Add ? links.Append(link).ToArray() : links.ToArray());
        await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
        return Unit.Value;
    }
}
