/*
 * Describes one connection card: its name, texts, icon and available actions.
 */
namespace Oblatix.CyveTor.Server.Plugins.Connections;

public record Connection(string Name, string Description, string Title, ConnectionAction[] Actions, string Icon);
