namespace Oblatix.CyveTor.Server.Plugins.Connections.Forms;

/// <summary>
/// Texts shown, not edited (such as the redirect URIs to enter at the outside service), with an
/// optional action beside them.
/// </summary>
public record ConnectionLabelsField(string Id, string Label, string? DependsOn = null, object? DependsValue = null,
    string[]? Values = null, ConnectionAction? Action = null, string? HelpText = null)
    : ConnectionField(Id, Label);
