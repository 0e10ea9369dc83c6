/*
 * Describes a radio field on a connection form: its options and selected value, optionally shown
 * only when another field has a given value.
 */
namespace Oblatix.CyveTor.Server.Plugins.Connections.Forms;

public record ConnectionRadio(string Id, string Label, string? DependsOn, object? DependsValue, ConnectionOption[] Options,
    object Selected, string? HelpText = null) : ConnectionField(Id, Label);
