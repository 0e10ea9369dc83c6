namespace Oblatix.CyveTor.Server.Plugins.Connections;

/// <summary>
/// A connection the user can make, with the action that starts it.
/// </summary>
public record ConnectionType(string Name, string Description, ConnectionAction Action, string Icon);
