using Oblatix.CyveTor.Server.Plugins.Connections.Forms;

namespace Oblatix.CyveTor.Server.Plugins.Connections;

/// <summary>
/// A button of a card or form, or the answer to a form sent: where the UI goes next, a warning to
/// confirm first, or the errors to show instead.
/// </summary>
public record ConnectionAction
{
    public ConnectionAction(string? name, string? url = null, ConnectionActionType? type = null, string? warning = null,
        string? errorMessage = null, ConnectionFormError[]? errorMessages = null)
    {
        Name = name;
        Url = url;
        Type = type;
        Warning = warning;
        ErrorMessage = errorMessage;
        ErrorMessages = errorMessages;
    }

    public string? Name { get; }

    public string? Url { get; }

    public ConnectionActionType? Type { get; }

    public string? Warning { get; }

    public string? ErrorMessage { get; }

    /// <summary>The errors by form field.</summary>
    public ConnectionFormError[]? ErrorMessages { get; }
}
