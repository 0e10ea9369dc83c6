/*
 * Describes one choice of a connection radio field: an optional label and its value.
 */
namespace Oblatix.CyveTor.Server.Plugins.Connections.Forms;

public record ConnectionOption(string? Label, object Value);
