namespace Oblatix.CyveTor.Server.Plugins.Connections.Forms;

/// <summary>
/// A plug-in's form (configuration, settings), shown by the connections UI.
/// </summary>
public record ConnectionForm(string Title, string? HelpLink, ConnectionField[] Fields, ConnectionAction[] Actions, string Icon);
