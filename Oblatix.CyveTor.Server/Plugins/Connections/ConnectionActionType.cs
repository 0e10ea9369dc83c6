namespace Oblatix.CyveTor.Server.Plugins.Connections;

/// <summary>
/// How the UI follows an action's URL: opens it in a lightbox or a lightbox over one, sends the
/// form there (Post, FormMethod), goes there (Get, Redirect, ApiRedirect) or removes the card.
/// </summary>
public enum ConnectionActionType
{
    Lightbox,
    Sublightbox,
    Post,
    Get,
    Redirect,
    Delete,
    FormMethod,
    ApiRedirect,
}
