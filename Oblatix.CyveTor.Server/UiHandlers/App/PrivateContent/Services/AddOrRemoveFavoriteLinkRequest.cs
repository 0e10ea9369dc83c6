/*
 * A request to add or remove a favorite link of a given type; it needs private UI access and
 * returns no payload.
 */
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Services;

[UiRequest(UiRequestAccess.Private)]
public record AddOrRemoveFavoriteLinkRequest(string Url, bool Add, FavoriteLinkType Type) : IRequest<Unit>;
